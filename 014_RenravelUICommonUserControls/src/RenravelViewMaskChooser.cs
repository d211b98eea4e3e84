/*
 * Templated control holding a mask string that can be filled from a chooser dialog. Clicking the
 * AdvancedSelectionButton template part navigates the dialog region to the mask chooser view model
 * with new navigation parameters. Each MaskSelected event from that view model writes the chosen
 * mask's MaskString into Mask.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.UI.Common.UserControls.ViewMaskChooser;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelViewMaskChooser : Control
    {
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(nameof(Mask), typeof(string), typeof(RenravelViewMaskChooser), new PropertyMetadata(null));

        private bool m_MaskChooserAlreadyOpen;
        public string Mask
        {
            get { return (string) GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("AdvancedSelectionButton") is Button advancedMaskSelectionButton)
                advancedMaskSelectionButton.Click += (o, args) => RaiseMaskChooser();
        }

        void RaiseMaskChooser()
        {
            if (m_MaskChooserAlreadyOpen)
                return;

            NavigationService.Current.NavigateTo<ViewMaskChooserNavigationParameters, IViewMaskChooserDialogViewModel>(RegionNames.DialogRegion, new ViewMaskChooserNavigationParameters(), viewModel =>
            {
                m_MaskChooserAlreadyOpen = true;
                // Only the MaskString of the selected mask is kept; the rest of the selection
                // object is not stored.
                viewModel.MaskSelected += (sender, args) => Mask = args.SelectedMask.MaskString;
                m_MaskChooserAlreadyOpen = false;
            });
        }
    }
}
