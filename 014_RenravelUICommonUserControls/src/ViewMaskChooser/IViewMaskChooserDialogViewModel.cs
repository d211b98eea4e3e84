using Renravel.Common.Configuration;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;

namespace Renravel.UI.Common.UserControls.ViewMaskChooser
{
    /// <summary>
    /// Public interface of the view model class to interact with the view mask chooser dialog.
    /// </summary>
    public interface IViewMaskChooserDialogViewModel : IDataEditorViewModel, IAcceptsParameters<ViewMaskChooserNavigationParameters>
    {
        /// <summary>
        /// Updates the currently selected mask.
        /// </summary>
        /// <param name="selectedMask">MaskTemplate updating the current one.</param>
        void UpdateSelectedMask(MaskTemplate selectedMask);

        /// <summary>
        /// Fires whenever a mask is selected.
        /// </summary>
        event System.EventHandler<MaskSelectedEventArgs> MaskSelected;
    }
}
