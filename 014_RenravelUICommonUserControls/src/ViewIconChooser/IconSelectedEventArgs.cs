/*
 * Carries the id and name of a chosen icon to subscribers; both values are fixed when the object
 * is constructed.
 */
using System;

namespace Renravel.UI.Common.UserControls.ViewIconChooser
{
    public class IconSelectedEventArgs : EventArgs
    {
        public string SelectedIconId { get; private set; }
        public string SelectedIconName { get; private set; }

        public IconSelectedEventArgs(string selectedIconId, string selectedIconName)
        {
            SelectedIconId = selectedIconId;
            SelectedIconName = selectedIconName;
        }
    }
}
