using System;

using Renravel.Infrastructure.Composition;
using MiriRa.Common;

namespace Renravel.Infrastructure.UserInterface
{
    public interface IDataEditorViewModel : IViewModel
    {
        #region Methods

        /// <summary>
        /// Transfers data from edited instance to live instance.
        /// Executed when Save button is clicked for a single instance editor 
        /// when used as a view in a multi-instance data browser or viewer.
        /// Executed when changes are committed in a data browser or viewer 
        /// when the editor is used as a child view.
        /// </summary>
        void CommitChanges();

        /// <summary>
        /// Counterpart to CommitChanges, for dropping the edits made to the edited instance.
        /// </summary>
        void DiscardChanges();

        #endregion

        #region Events

        /// <summary>
        /// Both events carry DataEditorEventArgs, so one handler can serve commit and discard
        /// alike.
        /// </summary>
        event EventHandler<DataEditorEventArgs> ChangesCommitted;

        event EventHandler<DataEditorEventArgs> ChangesDiscarded;

        #endregion
    }
}
