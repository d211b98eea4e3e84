#region

using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Process;

#endregion

namespace MiriRa.CorrectionProcess
{
    /// <summary>
    ///     An interface for accessing correction data related to a process.
    /// </summary>
    public interface ICorrectionProcessDefinition : IProcessDefinition
    {
        /// <summary>
        /// Whether the process redoes or reverses the forward process.
        /// </summary>
        CorrectionType CorrectionType { get; }

        /// <summary>
        /// The process whose effects this correction compensates.
        /// </summary>
        IProcessDefinition ForwardProcessDefinition { get; }
    }
}
