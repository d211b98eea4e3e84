#region

using MiriRa.BoundedContext;
using MiriRa.Translation;
using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Process
{
    /// <summary>
    /// Turns a process diagram into a linked tree of instruction nodes.
    /// </summary>
    public interface IInstructionTranslationService
    {
        /// <summary>
        /// Clears state kept from an earlier translation, so call it before reusing the service.
        /// </summary>
        void Reset();

        /// <summary>
        /// Build the instructions for the diagram model, starting in the root node.
        /// </summary>
        IInstructionNode Translate(IProcessDiagramModel diagramModel, ModelGenerationFlag generationFlags, IOperatingContext operatingContext);

        /// <summary>
        /// Builds the instructions for the diagram model, starting in the specified order.
        /// </summary>
        IInstructionNode Translate(IProcessDiagramModel diagramModel, IDiagramNode startNode, ModelGenerationFlag generationFlags, ParentScopeChain parentScope, IOperatingContext operatingContext);
    }
}
