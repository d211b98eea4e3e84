#region

using System.ComponentModel;

#endregion

namespace MiriRa.CorrectionProcess
{
    /// <summary>
    ///     Specifies the type of compensating event that this process performs.
    /// </summary>
    public enum CorrectionType
    {
        /// <summary>
        /// Zero is the value of an uninitialised field, so a new process starts with no correction
        /// type.
        /// </summary>
        [Description("<Not specified>")] None = 0,
        [Description("Redo")] Redo = 1,
        [Description("Reversal")] Reversal = 2
    }
}
