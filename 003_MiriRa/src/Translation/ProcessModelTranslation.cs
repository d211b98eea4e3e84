/*
 * Supports turning process models into indented IL-style text and tracks what that text depends
 * on. ILTextWriter wraps a TextWriter and prefixes each written line with an indent built from a
 * level, which is cached until the level changes. Each of its public and protected methods logs
 * any failure through ExceptionLogger and then rethrows. ReferenceTracker collects namespace
 * providers, either given directly or found by visiting expressions, and GenerateUsesStatements
 * turns such a collection into sorted "Uses" lines. TranslationContext holds per-translation
 * settings and a two-way, per-scope map between process nodes and the instruction nodes generated
 * for them, which lets callers check whether a node has already been emitted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;

namespace MiriRa.Translation
{
    public class IlKeywordProviderService : IIlKeywordProviderService
    {
        /// <summary>
        /// The constructor assigns an empty list and the setter is private, so any keywords can
        /// only come from a subclass overriding this virtual property.
        /// </summary>
        public virtual IEnumerable<string> Keywords { get; private set; }
        
        public IlKeywordProviderService()
        {
            Keywords = new List<string>();
        }
    }    
    public class IlKeywordAttribute : Attribute { }
    public abstract class ILTextWriter 
    {
        private readonly TextWriter _innerWriter;
        private readonly IOperatingContext _operatingContext;

        /// <summary>
        /// Cached indent text; null marks it stale so the next read of CurrentIndent rebuilds it
        /// from _indentLevel.
        /// </summary>
        private string _currentIndent;
        /// <summary>
        /// Count of indent steps; DecreaseIndent stops at zero, so this never goes negative.
        /// </summary>
        private int _indentLevel = 0;
        
        /// <summary>
        /// Rebuilds only after the level changed, appending four spaces per level: level 2 gives
        /// eight spaces, level 0 gives an empty string.
        /// </summary>
        protected string CurrentIndent
        {
            get
            {
                if (_currentIndent == null)
                { 
                    _currentIndent = string.Empty;
                    for (var i = 0; i < _indentLevel; i++)
                    {
                        _currentIndent += "    "; // Standard indent 4 spaces
                    }
                }

                return _currentIndent;
            }
        }

        protected IOperatingContext OperatingContext => _operatingContext;

        protected ILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext)
        {
            _innerWriter = innerWriter;
            _operatingContext = operatingContext;
        }
        
        /// <summary>
        /// At level zero the call does nothing; otherwise it drops one level and clears the cached
        /// indent so the next write uses the new width.
        /// </summary>
        public void DecreaseIndent()
        {
            try
            {
                if (_indentLevel > 0)
                {
                    _indentLevel--;
                    _currentIndent = null;
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "decreasing indent");
                throw;
            }
        }
        
        /// <summary>
        /// No upper bound is applied, and clearing the cache makes the next write pick up the extra
        /// four spaces.
        /// </summary>
        public void IncreaseIndent()
        {
            try
            {
                _indentLevel++;
                _currentIndent = null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "increasing indent");
                throw;
            }
        }

        /// <summary>
        /// The text is concatenated after the indent and written without composite formatting, so
        /// braces in it are written literally.
        /// </summary>
        public void WriteVerbatimLine(string text)
        {
            try
            {
                _innerWriter.WriteLine(CurrentIndent + text);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing verbatim line containing the specified contents");
                throw;
            }
        }
        
        public void WriteIndentedVerbatimText(string text)
        {
            try
            {
	            // Splitting on "\r\n" as well as "\n" handles both line-ending styles, and each
	            // piece gets the current indent; RemoveEmptyEntries drops blank lines, so "a\n\nb"
	            // writes only two lines, though lines holding just spaces are kept.
	            foreach (var line in text.Split(new string[]{ "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
	            {
	                _innerWriter.WriteLine(CurrentIndent + line);
	            }
	        }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing indented verbatim line containing the specified contents");
                throw;
            }
        }

        /// <summary>
        /// The indent is joined to the format string before composite formatting, so literal braces
        /// in the text must be doubled even when no arguments are passed.
        /// </summary>
        [StringFormatMethod("format")]
        public void WriteLine(string format, params object[] formatArgs)
        {
            try
            {
                _innerWriter.WriteLine(CurrentIndent + format, formatArgs);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing line containing the specified contents");
                throw;
            }
        }

        /// <summary>
        /// Writes only the line terminator, without any indent, producing a truly empty line.
        /// </summary>
        protected void WriteLine()
        {
            try
            {
                _innerWriter.WriteLine();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing line terminator");
                throw;
            }
        }

        /// <summary>
        /// Prepends the current indent and formats like WriteLine, but adds no line terminator.
        /// </summary>
        [StringFormatMethod("format")]
        protected void Write(string format, params object[] formatArgs)
        {
            try
            {
                _innerWriter.Write(CurrentIndent + format, formatArgs);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the specified contents");
                throw;
            }
        }
        
        /// <summary>
        /// Deduplicates the references through ILNamespaceProcessor, orders them by QualifiedName
        /// and writes one "Uses" line per reference, each ending in a line terminator. The first
        /// line carries no indent, because the caller places the result at a position already
        /// indented; later lines are prefixed with referencesIndent. An empty input returns an
        /// empty string.
        /// </summary>
        protected string GenerateUsesStatements(IEnumerable<INamespaceProvider> referenceTracker, string referencesIndent, IOperatingContext operatingContext)
        {
            try
            {
                var usesTextBuilder = new StringBuilder();
                var referenceProcessor = new ILNamespaceProcessor();
                var uniqueReferences = referenceProcessor.ExtractUniqueReferences(referenceTracker, operatingContext);
                // Becomes true once the first, unindented line has been written.
                var firstEntry = false;
                
                foreach (var reference in uniqueReferences.OrderBy(item => item.QualifiedName))
                {
                    if (firstEntry == false)
                    {
                        usesTextBuilder.AppendLine($"Uses {reference.ModelType} {reference.QualifiedName}");
                        firstEntry = true;
                    }
                    else
                    {
                        usesTextBuilder.AppendLine($"{referencesIndent}Uses {reference.ModelType} {reference.QualifiedName}");
                    }
                }

                return Convert.ToString(usesTextBuilder);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "generating uses statements");
                throw;
            }
        }
    }
    
    
    /// <summary>
    /// Keeps two stores: a dictionary of tracked providers and a list of dynamic types. Enumeration
    /// yields the Union of both, so an item present in both or added to the list twice appears only
    /// once.
    /// </summary>
    public class ReferenceTracker : IEnumerable<INamespaceProvider>
    {
        /// <summary>
        /// One visitor instance is reused for every expression passed to FindReferences.
        /// </summary>
        private readonly ExpressionDependencyFinderVisitor _expressionDependencies;
        /// <summary>
        /// Keyed by Id, so adding a provider with an Id already present replaces the earlier entry
        /// rather than failing.
        /// </summary>
        private readonly Dictionary<Identifier, INamespaceProvider> _tracker;
        /// <summary>
        /// Holds dynamic type definitions only; it may contain repeats, which Union removes when
        /// enumerating.
        /// </summary>
        private readonly IList<INamespaceProvider> _typeTracker;
        
        public ReferenceTracker()
        {
            _tracker = new Dictionary<Identifier, INamespaceProvider>();
            _typeTracker = new List<INamespaceProvider>();
            _expressionDependencies = new ExpressionDependencyFinderVisitor();
        }
        
        public IEnumerator<INamespaceProvider> GetEnumerator()
        {
            return _tracker.Values.Union(_typeTracker).GetEnumerator();
        }
        
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        public void Add(INamespaceProvider item)
        { 
            try
            {
                // Null items and items in the global namespace are ignored. Any other item that is
                // not a type definition always goes into the dictionary. A type definition without
                // NotTracked or Dynamic goes into the dictionary. One with Dynamic goes only into
                // the list, and one with only NotTracked is dropped.
                if (item != null && Equals(item.Namespace, MiriRa.TypeDefinition.NamespaceInfo.Global) == false)
                {
                    var typeDefinition = item as ITypeDefinition;
                    
                    // Exclude not tracked and dynamic types from being added to tracker
                    if (typeDefinition == null || typeDefinition.Classification.HasAnyFlag(TypeDefinitionClassification.NotTracked,
                                               TypeDefinitionClassification.Dynamic) == false)
                    {
                        _tracker[item.Id] = item;
                    }
                    
                    // Dynamic types are not generated, however their usage needs to be tracked in order to populate the 'uses' statements at the top of the text file
                    if (typeDefinition != null && typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Dynamic))
                    {
                        _typeTracker.Add(item);
                    }
                }
            }
            catch (Exception exception)
            {
                var namespaceInfo = ExceptionLogger.Try(() => item.Namespace); 
                ExceptionLogger.LogException(exception, "adding namespace [{0}]", namespaceInfo);
                throw;
            }
        }

        /// <summary>
        /// A null collection is ignored; each element goes through Add with its filtering rules.
        /// </summary>
        public void AddRange(IEnumerable<INamespaceProvider> collection)
        {
            try
            {
                if (collection != null)
                {
                    foreach (var item in collection)
                    {
                        Add(item);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding namespaces");
                throw;
            }
        }

        /// <summary>
        /// ReferencePaths is cleared before the visit so paths from an earlier visit of the same
        /// expression are not added again; after the visitor runs, whatever it left in
        /// ReferencePaths is added through AddRange. A null expression is skipped.
        /// </summary>
        public void FindReferences(IExpression expression)
        {
            try
            {
                if (expression != null)
                {
                    expression.ReferencePaths.Clear();
                    expression.Accept(_expressionDependencies);
                    AddRange(expression.ReferencePaths);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding references for expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Unlike AddRange, the collection itself is not null-checked; null elements inside it are
        /// skipped by the single-expression overload.
        /// </summary>
        public void FindReferences(IEnumerable<IExpression> expressions)
        {
            try
            {            
                foreach (var expression in expressions)
                {
                    FindReferences(expression);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding references for collection of expressions");
                throw;
            }
        }
    }
    /// <summary>
    /// Callers must set ScopeRegistry before IsNodeGenerated and VariableContext before
    /// ParseExpression, since both are read without checks.
    /// </summary>
    public class TranslationContext
    {
        #region Fields

        private readonly IOperatingContext _operatingContext;
        /// <summary>
        /// Both maps are keyed first by scope, so one process node can map to different
        /// instructions in different scopes. RegisterNodeInstruction fills them together so each
        /// stays the inverse of the other.
        /// </summary>
        private readonly IDictionary<Scope, Dictionary<IInstructionNode, IProcessNode>> _instructionToProcessNodeLookup;
        private readonly IDictionary<Scope, Dictionary<IProcessNode, IInstructionNode>> _processToInstructionNodeLookup;
        
        
        private ModelGenerationFlag _generationFlags;
        private IProcessDiagramModel _diagramModel;
        private PathScopeRegistry _scopeRegistry;
        private IVariableContext _variableContext;
        private ProcessNodePathCollection _processNodePath;
        
        #endregion
        
        #region Properties

        public IOperatingContext OperatingContext => _operatingContext;

        public ModelGenerationFlag GenerationFlags
        {
            get => _generationFlags;
            set => _generationFlags = value;
        }

        public IProcessDiagramModel DiagramModel
        {
            get => _diagramModel;
            set => _diagramModel = value;
        }

        public PathScopeRegistry ScopeRegistry
        {
            get => _scopeRegistry;
            set => _scopeRegistry = value;
        }

        public IVariableContext VariableContext
        {
            get => _variableContext;
            set => _variableContext = value;
        }

        public ProcessNodePathCollection ProcessPathNodeCollection
        {
            get => _processNodePath;
            set => _processNodePath = value;
        }
        #endregion
        #region Constructor

        public TranslationContext(IOperatingContext operatingContext)
        {
            _operatingContext = operatingContext;
            _processToInstructionNodeLookup = new Dictionary<Scope, Dictionary<IProcessNode, IInstructionNode>>();
            _instructionToProcessNodeLookup = new Dictionary<Scope, Dictionary<IInstructionNode, IProcessNode>>();
        }
        #endregion
        #region Utility

        /// <summary>
        /// Parses with the shared ExpressionParser.Current, resolving names against the variable
        /// definitions of the current VariableContext.
        /// </summary>
        public IExpression ParseExpression(string expression)
        {
            try
            {
                return ExpressionParser.Current.Parse(expression, VariableContext.VariableDefinitions, OperatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "parsing expression [{0}]", expression);
                throw;
            }
        }
        
        /// <summary>
        /// Clears only the node and instruction maps; the generation flags, diagram model,
        /// registry, variable context and path collection keep their values.
        /// </summary>
        public void Reset()
        {
            try
            {
                _processToInstructionNodeLookup.Clear();
                _instructionToProcessNodeLookup.Clear();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "resetting translation context");
                throw;
            }
        }

        /// <summary>
        /// Resolves the scope for the node and path through ScopeRegistry, then reports whether an
        /// instruction has been registered for the node in that scope.
        /// </summary>
        public bool IsNodeGenerated(IProcessNode processNode, ProcessNodePath path)
        {
            try
            {
                var scope = ScopeRegistry.RetrieveScope(processNode, path);
                return FindInstructionForNode(processNode, scope) != null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "checking whether the node is generated [{0}]", processNode);
                throw;
            }
        }

        /// <summary>
        /// Looks up the scope's map first, then the node within it; a miss at either level returns
        /// null.
        /// </summary>
        public IInstructionNode FindInstructionForNode(IProcessNode processNode, [NotNull]Scope scope)
        {
            try
            {
                _processToInstructionNodeLookup.TryGetValue(scope, out var processToInstructionNodeLookup);
                if (processToInstructionNodeLookup.IsNotEmpty() && processToInstructionNodeLookup.TryGetValue(processNode, out var instruction))
                {
                    return instruction;
                }

                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding instruction node for process node [{0}]", processNode);
                throw;
            }
        }
        
        /// <summary>
        /// Mirror of FindInstructionForNode over the reverse map: a missing scope map or
        /// unregistered instruction gives null.
        /// </summary>
        public IProcessNode FindNodeForInstruction(IInstructionNode instructionNode, Scope scope)
        {
            try
            {
                _instructionToProcessNodeLookup.TryGetValue(scope, out var instructionToProcessNodeLookup);
                if (instructionToProcessNodeLookup.IsNotEmpty() && instructionToProcessNodeLookup.TryGetValue(instructionNode, out var processNode))
                {
                    return processNode;
                }

                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding process node for instruction node [{0}]", instructionNode);
                throw;
            }
        }
        
        /// <summary>
        /// Per-scope maps are created on first use. Because Dictionary.Add throws on a duplicate
        /// key, each process node and each instruction can be registered only once per scope.
        /// Example: registering P1 with I1 in scope S makes FindInstructionForNode(P1, S) return I1
        /// and FindNodeForInstruction(I1, S) return P1, while lookups of P1 in another scope still
        /// return null.
        /// </summary>
        public void RegisterNodeInstruction(IProcessNode processNode, IInstructionNode instructionNode, [NotNull] Scope scope)
        {
            try
            {
                if (!_processToInstructionNodeLookup.TryGetValue(scope, out var processToInstructionNodeLookup))
                {
                    processToInstructionNodeLookup = new Dictionary<IProcessNode, IInstructionNode>();
                    _processToInstructionNodeLookup.Add(scope, processToInstructionNodeLookup);
                }
                
                if (!_instructionToProcessNodeLookup.TryGetValue(scope, out var instructionToProcessNodeLookup))
                {
                    instructionToProcessNodeLookup = new Dictionary<IInstructionNode, IProcessNode>();
                    _instructionToProcessNodeLookup.Add(scope, instructionToProcessNodeLookup);
                }
                
                processToInstructionNodeLookup.Add(processNode, instructionNode);
                instructionToProcessNodeLookup.Add(instructionNode, processNode);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "registering process node [{0}] with instruction node [{1}]", processNode, instructionNode);
                throw;
            }
        }
        #endregion
    }
}
