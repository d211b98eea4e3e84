/*
 * Event data that carries the one display field whose value changed; the field is set at
 * construction and cannot be replaced afterwards.
 */
using MiriRa.View;
using System;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class FieldChangedEventArgs : EventArgs
    {
        public ViewElementDisplayField ChangedField { get; private set; }

        public FieldChangedEventArgs(ViewElementDisplayField changedField)
        {
            ChangedField = changedField;
        }
    }
}
