using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Renravel.Common.Utility;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls.ExpressionEditor;
using Renravel.UI.Common.UserControls.ViewColorChooser;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// The node color chooser is a text box control with a drop down selector for switching between
    /// strongly typed or expression based color input. The user may select a specific color value or a
    /// theme or palette based color name.  Or, a configuration expression which evaluates to a specific 
    /// color name or instance at generation time.
    /// </summary>
    public class RenravelNodeColorChooser : RenravelExpressionTextBox
    {
        #region Dependency Properties

        public static readonly DependencyProperty AvailableNamedColorsProperty = DependencyProperty.Register(
            "AvailableNamedColors", typeof(IEnumerable<string>), 
            typeof (RenravelNodeColorChooser), 
            new PropertyMetadata(GetDefaultAvailableColors()));

        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof (string), typeof (RenravelNodeColorChooser),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        #endregion


        /// <summary>
        /// Gets the selected (current) color value.
        /// This may be a color name such as red or LightGray.  Or, it 
        /// may be a custom color expression, where the user has provided a custom
        /// color instance (i.e. SolidColorBrush, Color, etc.)
        /// </summary>
        public string SelectedColor
        {
            get { return (string) GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Gets the list of available named colors.
        /// </summary>
        public IEnumerable<string> AvailableNamedColors
        {
            get { return (IEnumerable<string>) GetValue(AvailableNamedColorsProperty); }
            set { SetValue(AvailableNamedColorsProperty, value); }
        }

        /// <summary>
        /// Applies the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Templates without an AdvancedSelectionButton part still work; they simply offer no
            // dialog.
            if (GetTemplateChild("AdvancedSelectionButton") is Button advancedButton)
            {
                advancedButton.Click += (o, args) => { ShowAdvancedColorChooser(); };
            }
        }


        /// <summary>
        /// Gets the default available named colors.
        /// </summary>
        /// <returns></returns>
        private static List<string> GetDefaultAvailableColors()
        {
            // Reads the property names of Colors, such as Red or LightGray. The list is built once
            // when the metadata is registered and is shared as the default by every instance.
            return PropertyUtil.GetPropertyNames(typeof(Colors)).ToList();
        }

        private void ShowAdvancedColorChooser()
        {
            if (_showingDialog)
            {
                // Only one chooser dialog per control at a time; the flag is set when the dialog's
                // view model is supplied and cleared by its cleanup action.
                return;
            }

            // The current SelectedColor is passed in so the dialog can open on the existing value.
            NavigationService.Current.NavigateTo<ViewColorChooserNavigationParameters, IViewColorChooserDialogViewModel>(
                RegionNames.DialogRegion, 
                new ViewColorChooserNavigationParameters(this.SelectedColor), 
                vm => 
                    {
                        _showingDialog = true;
                        vm.ColorSelected += OnColorSelected;

                        vm.CleanupActions.Add(() =>
                                                  {
                                                      vm.ColorSelected -= OnColorSelected;
                                                      _showingDialog = false;
                                                  });
                    });
        }

        private void OnColorSelected(object sender, ColorSelectedEventArgs args)
        {
            // The picked color is wrapped in double quotes so the expression text holds a string
            // literal, e.g. Red becomes "Red".
            this.SelectedColor = "\"" + args.SelectedColor + "\"";
        }

        /// <summary>
        /// If the dialog box is current showing.
        /// </summary>
        private bool _showingDialog;
    }
}
