/*
 * Hosts the unit test tabs, keeping its view model in DataContext and passing each newly selected
 * tab on to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.UnitTest
{
    public partial class UnitTestView : ViewUserControlBase, IUnitTestView
    {
        #region Properties

        public IUnitTestViewModel ViewModel
        {
            get
            {
                return (IUnitTestViewModel)this.DataContext;
            }
            set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }

                this.DataContext = value;

                // Raise PropertyChanged
                this.OnPropertyChanged(nameof(this.ViewModel));
            }
        }
        #endregion

        #region Constructors

        public UnitTestView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void UnitTestTabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a change that adds exactly one ModelEditorTabItem is passed on.
            // SelectionChanged bubbles, so changes from other selectors inside the tabs can reach
            // this handler; their items fail the type test and are ignored.
            if (e.AddedItems != null
            && e.AddedItems.Count == 1
            && e.AddedItems[0] is ModelEditorTabItem tabItem)
            {
                // DataContext must already hold an IUnitTestViewModel here, because ViewModel
                // casts it and calls into it directly.
                this.ViewModel.HandleUnitTestTabControlOnSelectionChanged(tabItem);
            }
        }

        #endregion
    }
}
