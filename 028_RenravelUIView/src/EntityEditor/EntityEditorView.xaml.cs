/*
 * A WPF control that keeps its view model in DataContext, announces when it is replaced, and
 * passes a newly selected editor tab to that view model.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
	public partial class EntityEditorView : ViewUserControlBase, IEntityEditorView, INotifyPropertyChanged
	{
		public new IEntityEditorViewModel ViewModel
		{
			get => (IEntityEditorViewModel) DataContext;
			set
			{
				// Assigning an equal view model returns early, so no change event is raised.
				if (Equals(ViewModel, value)) return;
				DataContext = value;
				OnPropertyChanged(nameof(ViewModel));
			}
		}

		public EntityEditorView()
		{
			InitializeComponent();
		}

		// ReSharper disable once UnusedMember.Local
		private void EntityEditorTabControl_OnSelectionChanged(object o, SelectionChangedEventArgs s)
		{
			// Only a selection adding exactly one ModelEditorTabItem is forwarded; any other
			// selection change is ignored.
			if (s.AddedItems != null && s.AddedItems.Count == 1 && s.AddedItems[0] is ModelEditorTabItem tabItem)
				ViewModel.HandleEntityEditorTabControlOnSelectionChanged(tabItem);
		}
	}
}
