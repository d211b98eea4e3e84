/*
 * Decides whether a connection between two connectable items in a diagram is valid.
 */
#region

using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Process
{
    public interface IConnectionValidator
    {
        bool IsValid(IDiagramModel diagram, IDiagramConnectable connectionFrom, IDiagramConnectable connectionTo, bool ignoreRepeatedNodes);
        /// <summary>
        /// Clears the details kept from the last validation before the validator is used again.
        /// </summary>
        void ResetLastValidationDetails();
    }
}
