/*
 * Holds a view element's UI actions in an observable list that can be copied.
 */
using System;
using System.Collections.ObjectModel;

namespace MiriRa.View
{
    /// <summary>
    /// The UI actions a view element offers.
    /// </summary>
    public class ViewElementUiActionCollection : ObservableCollection<ViewElementUiActionDefinition>, ICloneable
    {
        /// <summary>
        /// Adds a clone of each action, in the original order, to a new collection.
        /// </summary>
        public object Clone()
        {
            var clone = new ViewElementUiActionCollection();
            foreach (var uiAction in this)
                clone.Add((ViewElementUiActionDefinition)uiAction.Clone());
            return clone;
        }
    }
}
