/*
 * Code-behind for the build project view: it exposes its DataContext as the typed view model and,
 * on a single click of a text block, opens that block's tooltip text in the default browser when
 * the view model reports a default view.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.BuildProject
{
    /// <summary>
    /// Provides the build project view.
    /// </summary>
    public partial class BuildProjectView : ViewUserControlBase, IBuildProjectView
    {
        #region PROPERTIES
        /// <summary>
        /// Gets/Sets the data context as <see cref="IBuildProjectViewModel"/>.
        /// </summary>
        public IBuildProjectViewModel ViewModel
        {
            // Yields null when the DataContext is unset or is not an IBuildProjectViewModel.
            get => DataContext as IBuildProjectViewModel;
            set
            {
                // Assigning the same view model again does nothing and raises no change
                // notification.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                base.DataContext = value;

                // Notifies only after the DataContext is replaced.
                OnPropertyChanged(() => ViewModel);
            }
        }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Instantiates and returns a new instance of the <see cref="BuildProjectView"/> class.
        /// </summary>
        public BuildProjectView()
        {
            InitializeComponent();
        }
        #endregion

        #region EVENTS

        private void RenravelTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ignores the later presses of a double or triple click, whose ClickCount exceeds one.
            if (e.ClickCount == 1)
            {
                var textBlock = sender as RenravelTextBlock;
                if (textBlock != null && ViewModel.DefaultViewExists)
                {
                    // The tooltip's text is what gets opened in the browser.
                    WebUtil.OpenDefaultBrowser(Convert.ToString(textBlock.ToolTip));
                }
            }
        }
        #endregion
    }
}
