/*
 * Templated control that lets the user pick an icon through a dialog and holds the pick as an id
 * and a display name. After the template is applied, clicking or focusing the SelectedIconBox part
 * navigates the dialog region to the icon chooser view model, and the ClearSelectionButton part
 * resets both values. The dialog's view model is seeded with the current id, and its IconSelected
 * event writes the id and name back. A flag stops repeat navigation while a dialog is open, and a
 * cleanup action on the view model removes the subscription.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.UI.Common.UserControls.ViewIconChooser;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelViewIconChooser : Control
    {
        public static readonly DependencyProperty SelectedIconIdProperty = DependencyProperty.Register(nameof(SelectedIconId), typeof(string), typeof(RenravelViewIconChooser), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedIconNameProperty = DependencyProperty.Register(nameof(SelectedIconName), typeof(string), typeof(RenravelViewIconChooser), new PropertyMetadata(null));

        /// <summary>
        /// Set once the dialog view model has been initialized and cleared by its cleanup action;
        /// while it is true, RaiseIconChooser returns without navigating.
        /// </summary>
        private bool m_IconChooserAlreadyOpen;

        public string SelectedIconName
        {
            get { return (string)GetValue(SelectedIconNameProperty); }
            set { SetValue(SelectedIconNameProperty, value); }
        }

        public string SelectedIconId
        {
            get { return (string)GetValue(SelectedIconIdProperty); }
            set { SetValue(SelectedIconIdProperty, value); }
        }

        static RenravelViewIconChooser()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelViewIconChooser), new FrameworkPropertyMetadata(typeof(RenravelViewIconChooser)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Template parts are looked up by name and skipped if missing or of another type, so a
            // template may leave them out.
            if (GetTemplateChild("SelectedIconBox") is Control selectedIconTextBox)
            {
                selectedIconTextBox.MouseDown += (o, args) => RaiseIconChooser();
                selectedIconTextBox.GotFocus += (o, args) => RaiseIconChooser();
            }

            if (GetTemplateChild("ClearSelectionButton") is Button clearSelectionButton)
                clearSelectionButton.Click += (o, args) => ClearIconSelection();
        }

        void RaiseIconChooser()
        {
            if (m_IconChooserAlreadyOpen)
                return;

            NavigationService.Current.NavigateTo<IViewIconChooserDialogViewModel>(RegionNames.DialogRegion, ViewModel_Initialized);
        }

        void ClearIconSelection()
        {
            // Both values are cleared together, matching how Icon_Selected sets them as a pair.
            SelectedIconId = null;
            SelectedIconName = null;
        }

        void ViewModel_Initialized(IViewIconChooserDialogViewModel viewModel)
        {
            m_IconChooserAlreadyOpen = true;
            viewModel.SelectedIconId = SelectedIconId;
            viewModel.IconSelected += Icon_Selected;
            // The cleanup action detaches the handler so this view model no longer writes into the
            // control, and clears the flag so the chooser can open again.
            viewModel.CleanupActions.Add(() =>
            {
                viewModel.IconSelected -= Icon_Selected;
                m_IconChooserAlreadyOpen = false;
            });
        }

        void Icon_Selected(object sender, IconSelectedEventArgs e)
        {
            SelectedIconId = e.SelectedIconId;
            SelectedIconName = e.SelectedIconName;
        }
    }
}
