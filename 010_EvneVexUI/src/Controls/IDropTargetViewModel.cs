using EvneVex.UI.Behaviors;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// ViewModels that want to support drop behaviors should implement this interface.
    /// </summary>
    public interface IDropTargetViewModel
    {
        /// <summary>
        /// These two properties are part of the contract alongside the DragEnter, DragOver,
        /// DragLeave and Drop methods. Because both have setters, code holding the interface may
        /// change them as well as read them. "Direct" and "positional" match the interface's
        /// naming. The drop details a target receives through IDropInfo include a
        /// RelativeDropPosition and target indexes. Implementations should keep these flags in step
        /// with how they read those values.
        /// </summary>
        bool AllowDirectDrop { get; set; }
        /// <summary>
        /// This flag is independent of AllowDirectDrop. Nothing in the interface stops both from
        /// being true or both from being false. A target with both false still receives the drag
        /// calls, so it must still set Effects or Handled to match.
        /// </summary>
        bool AllowPositionalDrop { get; set; }

        /// <summary>
        /// You must implement this method if you expect to be implementing drag and
        /// drop in your view model's class. You must update dropInfo to inform
        /// the infrastructure whether the view model actually supports the drag operation
        /// and if so, the specific drag and drop operations that are supported by
        /// this drop target.
        /// </summary>
        /// <param name="dropInfo">Provides full information about the drag operation.</param>
        void DragEnter(IDropInfo dropInfo);

        /// <summary>
        /// You must implement this method if you expect to be implementing drag and
        /// drop in your view model's class. The purpose of this function is to inform
        /// the infrastructure if the drag operation supports the view model.  You
        /// set Handled to true to indicate that this IDropTarget implementation
        /// supports this drag and drop operation.  If you do not set this value
        /// the drag cursor will show the universal "not allowed" cursor.  This method
        /// also allows the drop target to support dynamically computing the drag and
        /// drop operation to be used for drops.  This function updates
        /// dropInfo.Effects based on the current mouse position and state of
        /// the control/shift/alt modifier keys. If you don't implement this function
        /// but you receive this call, the default operation is to set dropInfo.Effects
        /// as specified for you in the DragEnter call.
        /// </summary>
        /// <param name="dropInfo">Provides full information about the drag operation.</param>
        void DragOver(IDropInfo dropInfo);

        /// <summary>
        /// You must implement this method if you expect to be implementing drag and
        /// drop in your view model's class. This method is always called once
        /// for you after the drag ends as long as the user leaves the boundary of the
        /// ViewModel without dropping the data. This method is also called in cases
        /// where the user cancels the drag/drop with escape, and in that circumstance,
        /// it is called even if the user does a drop later (in some other window perhaps).
        /// </summary>
        /// <param name="dropInfo">Provides full information about the drag operation.</param>
        void DragLeave(IDropInfo dropInfo);

        /// <summary>
        /// You must implement this method if you expect to be implementing drag and
        /// drop in your view model's class. This method is called if the view model's
        /// DragOver function returned DragDropEffects.Copy, DragDropEffects.Move, or
        /// DragDropEffects.Link, and the user ends the drag-and-drop operation by releasing
        /// the left mouse button while still within the bounds of this view model class.
        /// </summary>
        /// <param name="dropInfo">Provides full information about the drag operation.</param>
        void Drop(IDropInfo dropInfo);
    }
}
