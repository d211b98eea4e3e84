using System.Collections;
using System.Collections.Generic;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// Carries a selection change for the view to perform on the view model's behalf.
    /// </summary>
    public class ChangeSelectionActionConnector : ViewActionConnector<ChangeSelectionConnectorActionArgs>
    {
        /// <summary>
        /// Determines whether or not this connector allows actions to be deferred.
        /// If an action is deferred, newly added actions will supersede the deferred action.
        /// This is useful when, for example, input binding to a DataGrid selection that may be out of sync with the view model.
        /// </summary>
        protected override bool SupportDeferredActions => true;
    }

    public class ChangeSelectionConnectorActionArgs
    {
        /// <summary>
        /// The list is stored as given, without copying.
        /// </summary>
        public ChangeSelectionConnectorActionArgs(IList items)
        {
            Items = items;
        }

        public IList Items { get; }
    }
}
