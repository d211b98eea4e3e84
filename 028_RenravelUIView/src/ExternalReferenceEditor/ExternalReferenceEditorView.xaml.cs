/*
 * Code-behind for the external reference editor view: ViewModel reads and writes DataContext, and
 * tab selection changes are passed to the view model.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls;
using System.Windows;

namespace Renravel.UI.View.ExternalReferenceEditor {

    public partial class ExternalReferenceEditorView : ViewUserControlBase, IExternalReferenceEditorView {

        private void HandleTabControlSelectionChanged(object sender, SelectionChangedEventArgs eventArgs) {
            // A change is forwarded only when exactly one item was added and that item is a
            // ModelEditorTabItem. Other selection events are ignored.
            if (eventArgs.AddedItems != null && eventArgs.AddedItems.Count == 1 ) {
                if (eventArgs.AddedItems[0] is ModelEditorTabItem modelEditorTabItem) {
                    ViewModel.HandleTabControlOnSelectionChanged(modelEditorTabItem);
                }
            }
        }

        public IExternalReferenceEditorViewModel ViewModel {
            get => (IExternalReferenceEditorViewModel) DataContext;
            set => DataContext = value;
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public ExternalReferenceEditorView() {
            InitializeComponent();
        }
    }
}
