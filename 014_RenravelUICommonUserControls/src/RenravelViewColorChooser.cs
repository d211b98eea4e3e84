/*
 * Holds a named-color choice as a SelectedColor string that binds two-way, and by default offers
 * the names PropertyUtil reads from the WPF Colors type. An optional template button named
 * AdvancedSelectionButton opens a dialog through the navigation service. The dialog's view-model
 * reports picks through ColorSelected, which writes SelectedColor. A cleanup action registered on
 * that view-model unsubscribes and allows the dialog to be opened again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Renravel.Common.Utility;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.UI.Common.UserControls.ViewColorChooser;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelViewColorChooser : Control
    {
        private static List<string> GetAvailableKnownColorNames()
        {
            return PropertyUtil.GetPropertyNames(typeof (Colors)).ToList();
        }

        public string SelectedColor
        {
            get { return (string) GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public IEnumerable<string> AvailableNamedColors
        {
            get { return (IEnumerable<string>) GetValue(AvailableNamedColorsProperty); }
            set { SetValue(AvailableNamedColorsProperty, value); }
        }

        /// <summary>
        /// The default list is built once when the type initializes, and that single instance is
        /// the default for every control that does not set its own.
        /// </summary>
        public static readonly DependencyProperty AvailableNamedColorsProperty = DependencyProperty.Register(
            nameof(AvailableNamedColors),
            typeof (IEnumerable<string>),
            typeof (RenravelViewColorChooser),
            new PropertyMetadata(GetAvailableKnownColorNames()));

        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register
            (
                nameof(SelectedColor),
                typeof (string),
                typeof (RenravelViewColorChooser),
                new FrameworkPropertyMetadata
                (
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                )
            );

        bool _dialogOpen;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // An optional template part; if the template lacks it, or it is not a Button, the
            // advanced dialog cannot be opened.
            var advancedSelectionButton = GetTemplateChild("AdvancedSelectionButton") as Button;

            if (advancedSelectionButton != null)
            {
                advancedSelectionButton.Click += (o, args) =>
                {
                    ShowAdvancedSelectionDialog();
                };
            }
        }

        private void ShowAdvancedSelectionDialog()
        {
            // Keeps dialogs from stacking. The flag is set only inside the navigation callback,
            // once the dialog's view-model is available, and is cleared by its cleanup action.
            if (!_dialogOpen)
            {
                NavigationService.Current.NavigateTo
                (
                    RegionNames.DialogRegion,
                    new ViewColorChooserNavigationParameters(SelectedColor),
                    (IViewColorChooserDialogViewModel o) =>
                    {
                        _dialogOpen = true;
                        o.ColorSelected += OnColorSelected;
                        o.CleanupActions.Add
                        (
                            () =>
                            {
                                // Detaching here stops a closed dialog's view-model from holding
                                // this control and from writing SelectedColor later.
                                o.ColorSelected -= OnColorSelected;
                                _dialogOpen = false;
                            }
                        );
                    }
                );
            }
        }

        void OnColorSelected(object sender, ColorSelectedEventArgs colorSelectedEventArgs)
        {
            SelectedColor = colorSelectedEventArgs.SelectedColor;
        }
    }
}
