using Renravel.Infrastructure.UserInterface;

namespace Renravel.UI.Common.UserControls.ViewIconChooser
{
    /// <summary>
    /// Public interface of the view model class to present icons to the user.
    /// </summary>
    public interface IViewIconChooserDialogViewModel : IDataEditorViewModel
    {
        /// <summary>
        /// Current path of the selected icon.
        /// </summary>
        string CurrentPreviewPath { get; }

        /// <summary>
        /// Whether the icons are being loaded.
        /// </summary>
        bool IsIconViewLoading { get; set; }

        /// <summary>
        /// Id of the icon selected by the user.
        /// </summary>
        string SelectedIconId { get; set; }

        /// <summary>
        /// Fires whenever an icon is selected.
        /// </summary>
        event System.EventHandler<IconSelectedEventArgs> IconSelected;
    }
}
