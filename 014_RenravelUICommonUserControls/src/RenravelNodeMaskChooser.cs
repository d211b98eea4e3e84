using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.UI.Common.UserControls.ExpressionEditor;
using Renravel.UI.Common.UserControls.ViewMaskChooser;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// A Text box control with a drop down menu support advanced mask picking.
    /// </summary>
    public class RenravelNodeMaskChooser : RenravelExpressionTextBox
    {
        /// <summary>
        /// Dependency Property - The SelectedMask of this control.
        /// </summary>
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(RenravelNodeMaskChooser), new PropertyMetadata(null));

        /// <summary>
        /// Gets the selected (current) mask value.
        /// This may be a mask expression, such as x[A-Z]+y.
        /// Or, it may be a custom mask expression.
        /// </summary>
        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        /// <summary>
        /// Applies the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("AdvancedSelectionButton") is Button advancedButton)
            {
                advancedButton.Click += (o, args) => { ShowAdvancedColorChooser(); };
            }
        }


        private void ShowAdvancedColorChooser()
        {
            if (_showingDialog)
            {
                return;
            }

            // Unlike the color chooser, no current value is passed, so the dialog opens without
            // the existing Mask.
            NavigationService.Current.NavigateTo<ViewMaskChooserNavigationParameters, IViewMaskChooserDialogViewModel>(
                RegionNames.DialogRegion,
                new ViewMaskChooserNavigationParameters(),
                vm =>
                {
                    _showingDialog = true;
                    // This handler is never unsubscribed, so it stays attached for as long as the
                    // view model lives.
                    vm.MaskSelected += (o, args) =>
                    {
                        // The mask string is wrapped in double quotes so the expression text holds
                        // a string literal, e.g. x[A-Z]+y becomes "x[A-Z]+y".
                        this.Mask = "\"" + args.SelectedMask.MaskString + "\"";
                    };
                    // The flag is cleared in the same callback that sets it, so by the time this
                    // method returns it is false again and the check above does not block a second
                    // dialog.
                    _showingDialog = false;
                });
        }

        /// <summary>
        /// If the dialog box is current showing.
        /// </summary>
        private bool _showingDialog;
    }
}
