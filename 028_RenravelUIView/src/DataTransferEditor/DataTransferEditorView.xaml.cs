/*
 * WPF code-behind for the data transfer editor view. It exposes the control's DataContext as a
 * typed view model and forwards tab selections to that view model. Setting ViewModel replaces the
 * DataContext and then calls OnViewModelChanged, and the tab handler calls into whatever view
 * model is currently set.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;
using Unity;
using Prism.Commands;
using Prism.Events;
using Mindscape.WpfDiagramming;
using MiriRa;
using MiriRa.Entity;
using Renravel.Common.Utility;

namespace Renravel.UI.View.DataTransferEditor
{
    /// <summary>
    /// Interaction logic for DataTransferEditorView.xaml
    /// </summary>
    public partial class DataTransferEditorView : ViewUserControlBase, IDataTransferEditorView
    {
        #region Public Properties

        /// <summary>
        /// Dependency Property to the DataBound ViewModel
        /// </summary>
        public IDataTransferEditorViewModel ViewModel
        {
            // The cast throws if DataContext holds an object of another type, while a null
            // DataContext yields null.
            get { return (IDataTransferEditorViewModel)this.DataContext; }
            set
            {
                // Assigning the same instance again returns early, so OnViewModelChanged runs only
                // when the view model actually changes.
                if (Equals(ViewModel, value))
                {
                    return;
                }
                DataContext = value;
                // This runs after DataContext is assigned, so the getter returns the new value.
                OnViewModelChanged(ViewModel);
            }
        }
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DataTransferEditorView()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Event Handlers
        /// <summary>
        /// The DataTransferEditorView TabControl Selection Changed Handler
        /// </summary>
        /// <param name="sender">The Sender of the event</param>
        /// <param name="args">The Arguments associated with the event</param>
        private void DataTransferEditorView_TabControlSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.AddedItems != null)
            {
                // Only a selection that adds exactly one ModelEditorTabItem is forwarded; two
                // added items, or a plain TabItem, are ignored.
                if (args.AddedItems.Count == 1)
                {
                    var selectedTabItem = args.AddedItems[0] as ModelEditorTabItem;
                    if (selectedTabItem != null)
                    {
                        ViewModel.HandleTabControlOnSelectionChanged(selectedTabItem);
                    }
                }
            }
        }
        #endregion Event Handlers
    }
}
