using System;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// State of the modifier keys and mouse buttons during a drag-and-drop operation (same values
    /// as System.Windows.DragDropKeyStates).
    /// </summary>
    [Flags]
    public enum EvneVexDragDropKeyStates
    {
    }
}
