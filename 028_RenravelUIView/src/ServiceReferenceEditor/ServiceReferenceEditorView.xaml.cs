/*
 * Code-behind for the service reference editor. The view model lives in the DataContext.
 * SelectTabItem moves the tab control to the view model's DefaultTabItem, and the view passes a
 * single newly selected tab back to the view model.
 */
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.Common.UserControls;
using Renravel.Infrastructure;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public partial class ServiceReferenceEditorView : ViewUserControlBase, IServiceReferenceEditorView
    {
        public ServiceReferenceEditorView()
        {
            InitializeComponent();
        }

        public IServiceReferenceEditorViewModel ViewModel
        {
            get => (IServiceReferenceEditorViewModel) DataContext;
            // An equal value returns early, so no PropertyChanged is raised. Otherwise the
            // DataContext is swapped before the notification, so listeners read the new view
            // model.
            set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        /// The mapping is not in enum order: BehaviorList is index 1 and DataTransfer index 2, so
        /// it must follow the order of the tab control's items. Any DefaultTabItem value not listed
        /// here leaves the current selection unchanged.
        /// </summary>
        public void SelectTabItem()
        {
            switch (ViewModel.DefaultTabItem)
            {
                case ModelEditorTabItemType.Reference:
                    ServiceReferenceEditorTabControl.SelectedIndex = 0;
                    break;
                case ModelEditorTabItemType.DataTransfer:
                    ServiceReferenceEditorTabControl.SelectedIndex = 2;
                    break;
                case ModelEditorTabItemType.BehaviorList:
                    ServiceReferenceEditorTabControl.SelectedIndex = 1;
                    break;
                case ModelEditorTabItemType.Security:
                    ServiceReferenceEditorTabControl.SelectedIndex = 3;
                    break;
                case ModelEditorTabItemType.TagList:
                    ServiceReferenceEditorTabControl.SelectedIndex = 4;
                    break;
            }
        }

        private void ServiceReferenceEditorTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a change that adds exactly one item, and that item is a ModelEditorTabItem, is
            // forwarded. Changes with zero or several added items are ignored.
            if (e.AddedItems != null && e.AddedItems.Count == 1)
            {
                if (e.AddedItems[0] is ModelEditorTabItem tabItem)
                {
                    ViewModel.HandleTabControlOnSelectionChanged(tabItem);
                }
            }
        }
    }
}
