using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Translation;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    /// <summary>
    /// Provides services for translating a string representation into a
    /// process instruction tree that can be evaluated.
    /// </summary>
    public class InstructionTranslationService : IInstructionTranslationService
    {
        private readonly IPathScopeAnalyzerService mPathScopeAnalyzerService;
        private readonly IProcessNodeTranslatorFactory mTranslatorFactory;
        private IInstructionNode mRootInstructionNode;

        /// <summary>
        /// Instantiates a new instance of the <see cref="InstructionTranslationService"/> class.
        /// </summary>
        /// <param name="processNodeTranslatorFactory">The factory for retrieving process node translators.</param>
        /// <param name="pathScopeAnalyzerService">The object for determining the scope of specific paths of a process.</param>
        public InstructionTranslationService(IProcessNodeTranslatorFactory processNodeTranslatorFactory, IPathScopeAnalyzerService pathScopeAnalyzerService)
        {
            mTranslatorFactory = processNodeTranslatorFactory;
            mPathScopeAnalyzerService = pathScopeAnalyzerService;
        }

        /// <summary>
        /// Translates the specified <paramref name="diagramModel"/> into a tree of instructions.
        /// </summary>
        /// <param name="diagramModel">The model to be translated.</param>
        /// <param name="generationFlags">Flags for controlling how the model is generated.</param>
        /// <param name="operatingContext">The operating context from where the nodes in the diagram originate.</param>
        /// <returns>The root instruction of the translated tree.</returns>
        public IInstructionNode Translate(
            IProcessDiagramModel diagramModel,
            ModelGenerationFlag generationFlags,
            IOperatingContext operatingContext)
        {
            try
            {
                return Translate(diagramModel, null, generationFlags, null, operatingContext);
            }
            catch (Exception ex)
            {
                // The process definition is fetched through a guarded call, so a failure to read
                // it does not hide the original exception, which is rethrown unchanged.
                var definition = Renravel.Common.ExceptionLogger.Try<IProcessDefinition>(() => diagramModel.DiagramContext.ProcessDefinition);
                Renravel.Common.ExceptionLogger.LogException(ex, "translating diagram for process [{0}]", definition);
                throw;
            }
        }

        /// <summary>
        /// Translates the specified <paramref name="diagramModel"/> into a tree of instructions
        /// starting at the specified <paramref name="startNode"/>.
        /// </summary>
        /// <param name="diagramModel">The model to be translated.</param>
        /// <param name="startNode">Optional. The node within the model that translation must start. Null means start at the root.</param>
        /// <param name="generationFlags">Flags for controlling how the model is generated.</param>
        /// <param name="parentScope">Optional. The parent scope the node that is at the start of the translation range is to be placed in.</param>
        /// <param name="operatingContext">The operating context from where the nodes in the diagram originate.</param>
        /// <returns>The root instruction of the translated tree.</returns>
        public IInstructionNode Translate(
            IProcessDiagramModel diagramModel,
            IDiagramNode startNode,
            ModelGenerationFlag generationFlags,
            ParentScopeChain parentScope,
            IOperatingContext operatingContext)
        {
            try
            {
                var context = new TranslationContext(operatingContext)
                {
                    DiagramModel = diagramModel
                };

                var diagramProvider = diagramModel as IProcessDiagramContextProvider;
                // A model that does not provide a diagram context cannot be translated, because
                // the variable context and the process definition used in messages both come from
                // it.
                Guard.Null(diagramProvider.DiagramContext);

                context.VariableContext = diagramProvider.DiagramContext;
                context.GenerationFlags = generationFlags;

                // The analyzer both assigns every node a scope and splits the diagram into the
                // paths walked below; a null start node is passed straight through so the analyzer
                // decides where translation begins.
                var scopeRegistry = mPathScopeAnalyzerService.DetermineScope(startNode as IProcessNode, diagramModel, parentScope, out var processPathNodeCollection);

                context.ScopeRegistry = scopeRegistry;
                context.ProcessPathNodeCollection = processPathNodeCollection;

                Translate(context);

                // The root is kept in a field and is not cleared here, so a second translation
                // without calling Reset appends its top-level instructions after the previous
                // tree.
                return mRootInstructionNode;
            }
            catch (Exception ex)
            {
                var processDescription = Renravel.Common.ExceptionLogger.Try<IProcessDefinition>(() => diagramModel.DiagramContext.ProcessDefinition);
                var message = $"translating diagram for process [{processDescription}] starting with node [{startNode}] [flags: {generationFlags}].";
                Renravel.Common.ExceptionLogger.LogException(ex, message);
                throw;
            }
        }

        /// <summary>
        /// Causes the node to be reset.
        /// </summary>
        public void Reset()
        {
            try
            {
                // Clearing the root makes the next translation start a new tree instead of
                // appending to the previous one.
                mRootInstructionNode = null;
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "resetting instruction translation service");
                throw;
            }
        }

        private void Translate(TranslationContext context)
        {
            // Order matters: paths and their nodes are translated in collection order, and a child
            // can only be placed once its origin node has already been registered.
            foreach (var chain in context.ProcessPathNodeCollection.Paths)
            {
                foreach (var processNode in chain.Nodes)
                {
                    TranslateNode(processNode, chain, context);
                }
            }
        }

        private void TranslateNode(IProcessNode processNode, ProcessNodePath path, TranslationContext context)
        {
            try
            {
                // A node shared by several paths is translated only once; later paths reuse the
                // instruction already registered for it.
                if (!context.IsNodeGenerated(processNode, path))
                {
                    var translator = mTranslatorFactory.CreateTranslator(processNode);
                    // A node with no translator, or whose translator returns null, leaves no
                    // instruction and is not registered, so it cannot later serve as a point of
                    // origin for other nodes.
                    var instruction = translator?.Translate(processNode, context, path);

                    if (instruction == null)
                    {
                        // This means the process node could not translate, so returning means the instruction won't be placed.
                        return;
                    }

                    // In debug mode the debug marker wraps the real instruction and is what gets
                    // registered and placed, so it runs before the step itself.
                    if (context.GenerationFlags.HasFlag(ModelGenerationFlag.DebugProcess))
                    {
                        var helper = new ProcessNodeTranslationHelper<IProcessNode>(processNode, context, path);
                        var debugInstruction = helper.CreateInstruction<DebugBeginInstructionInstructionNode>();
                        debugInstruction.AppendImmediateNextInstruction(instruction);
                        instruction = debugInstruction;
                    }

                    DecorateAndPlaceInstruction(instruction, path, processNode, context);
                }
            }
            catch (Exception ex)
            {
                var message = $"Error translating node {processNode.GetType()} ({processNode.Description}) to an instruction ({processNode.DiagramContext.ProcessDefinition}): {ex.Message}";
                Renravel.Common.ExceptionLogger.LogException(ex, message);
                throw;
            }
        }

        private void DecorateAndPlaceInstruction(IInstructionNode instruction, ProcessNodePath path, IProcessNode processNode, TranslationContext context)
        {
            var registry = context.ScopeRegistry;
            var scope = registry.RetrieveScope(processNode, path);

            // The undecorated instruction (or its debug marker) is registered rather than the
            // comment wrapper, so children attach beneath the real instruction and not beneath the
            // label.
            context.RegisterNodeInstruction(processNode, instruction, scope);

            var helper = new ProcessNodeTranslationHelper<IProcessNode>(processNode, context, path);

            IInstructionNode decoratedInstruction = instruction;

            // Start and end nodes get no comment step; every other node is preceded by a comment
            // carrying its id, process id and text.
            if (!(processNode.IsStart || processNode.IsEnd))
            {
                var shapeInstruction = helper.CreateInstruction<IShapeCommentInstructionNode>();
                shapeInstruction.Id = processNode.Id;
                shapeInstruction.ProcessId = processNode.DiagramContext.ProcessDefinition.Id;
                shapeInstruction.Description = processNode.NodeText;

                shapeInstruction.AppendNextInstruction(instruction);

                decoratedInstruction = shapeInstruction;
            }

            // Place the new instruction with the specified scope
            var origin = scope.PathSection.PointOfOrigin;

            if (origin != null)
            {
                // There is a parent origin node. That might be a decorated instruction or it might be undecorated. And also,
                // that parent may have received a debug instruction (so always attach to whatever came after that, if that's what happened).
                var parentScope = registry.RetrieveScope(origin, path);

                var existingInstruction = context.FindInstructionForNode(origin, parentScope);

                // If the parent was wrapped by a debug marker, its children must hang off the real
                // instruction that follows the marker, not the marker itself.
                if (existingInstruction is IDebugBeginInstructionInstructionNode)
                {
                    existingInstruction = existingInstruction.NextInstructionNode;
                }

                // The path is passed along so the parent can tell which branch this child belongs
                // to.
                existingInstruction.AppendChildInstruction(decoratedInstruction, path);
            }
            else
            {
                // Nodes without a point of origin sit at the top level: the first becomes the root
                // and each later one is chained after it in translation order.
                if (mRootInstructionNode == null)
                {
                    mRootInstructionNode = decoratedInstruction;
                }
                else
                {
                    mRootInstructionNode.AppendNextInstruction(decoratedInstruction);
                }
            }
        }
    }
}
