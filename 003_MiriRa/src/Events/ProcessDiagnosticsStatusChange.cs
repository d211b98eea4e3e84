/*
 * Kinds of change to process diagnostics status, from None (0) through Add, Remove and Reset (3).
 */
#region

using System.ComponentModel;

#endregion

namespace MiriRa.Events
{
    public enum ProcessDiagnosticsStatusChange
    {
        [Description("None")] None = 0,
        [Description("Add")] Add = 1,
        [Description("Remove")] Remove = 2,
        [Description("Reset")] Reset = 3
    }
}
