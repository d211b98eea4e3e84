namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Defines the methods and properties that are required for the view model
    /// to be used with the <see cref="EditableContentControl"/> control.
    /// </summary>
    public interface IEditableContentControlViewModel : IViewModel
    {
        /// <summary>
        /// This method is called when the user is finished editing and the content
        /// control is being reset back to its display template.  At this
        /// point the content presenter becomes inbray again showing the normal template.
        ///
        /// The default implementation does nothing.
        /// </summary>
        void AfterCancelEdit();

        /// <summary>
        /// This method is for finalizing any pending work that should have been done by
        /// <see cref="IEditableLabelHostViewModel.AfterCancelEdit"/> or
        /// <see cref="ShouldCommit"/>.
        /// </summary>
        void AfterEndEdit();

        /// <summary>
        /// This property is used to determine if the editing mode should be
        /// entered for this item when the item is double clicked.
        ///
        /// The default implementation of this property returns true.
        /// </summary>
        bool IsEditOnDoubleClickEnabled { get; }

        /// <summary>
        /// Determines whether or not validation should be suspended on this view model.
        /// Suspension should only be set to true when the editable label is
        /// being canceled.  It should be set back to false when the label is committed.
        /// If not set to False when the label is committed, validation will
        /// still be skipped during the commit, but the validation will not continue
        /// to be suspended.  Use the AfterEndEdit() method to determine when the Commit
        /// was actually permanently changed.
        ///
        /// If SuspendValidation == false but validation is not taking place,
        /// it indicates that the EditableLabel was not on the active cell when
        /// cell editing on a DataGrid cell.  In that case, the user is in a transitory
        /// state with the  label not fully finished, so the error message need
        /// not be shown yet...you can show it when the focus lands back on the cell.
        /// </summary>
        bool SuspendValidation { get; set; }

        /// <summary>
        /// This method is called when the editing phase is being completed and the
        /// control is about to change from edit mode into normal presenter mode.  This method
        /// tells the view model class that the content control's value is committed and that
        /// the result it returns is the final value that should be used for the editable
        /// content control when the content control returns to its presenter state.  If false
        /// is returned from this method, editing will be canceled instead of being committed.
        /// </summary>
        /// <returns>
        /// True if the editable label should be committed, false to cancel the label edit.
        /// </returns>
        bool ShouldCommit();
    }
}
