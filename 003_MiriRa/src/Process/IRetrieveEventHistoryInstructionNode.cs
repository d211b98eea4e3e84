using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// Reads event history; LookupMode chooses Before or After.
    /// </summary>
    public interface IRetrieveEventHistoryInstructionNode : IInstructionNode
    {
        #region Properties

        /// <summary>
        ///     Serves a temporary first assignment before declaration is known.
        /// </summary>
        IVariableDefinition IntermediateVariable { get; set; }

        /// <summary>
        /// Before or After the event.
        /// </summary>
        LookupMode LookupMode { get; set; }

        /// <summary>
        /// Type whose event history is read.
        /// </summary>
        ITypeDefinition SourceTypeDefinition { get; set; }

        /// <summary>
        /// Variable holding the UI event.
        /// </summary>
        IVariableDefinition UiEventVariable { get; set; }

        #endregion
    }
}
