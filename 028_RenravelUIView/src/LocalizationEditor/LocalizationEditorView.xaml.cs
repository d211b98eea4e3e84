/*
 * Code-behind for the localization editor grid that puts cells straight into edit mode. Focusing
 * or selecting a row starts an edit, and preparing a templated cell moves keyboard focus into its
 * TextBox. The view model is held only in DataContext.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.LocalizationEditor
{
	/// <summary>
	/// Interaction logic for LocalizationEditorView.xaml
	/// </summary>
	public partial class LocalizationEditorView : ViewUserControlBase<LocalizationEditorView, ILocalizationEditorViewModel>, ILocalizationEditorView
	{
		public ILocalizationEditorViewModel ViewModel { [MethodImpl(MethodImplOptions.NoInlining)] get => (ILocalizationEditorViewModel)DataContext; [MethodImpl(MethodImplOptions.NoInlining)] set => DataContext = value; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public LocalizationEditorView()
		{
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LocaleEntriesDataGrid_GotFocus(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is DataGridCell cell)
			{
				// Focusing a cell in an unselected row only selects that row, and the selection
				// handler below then calls BeginEdit.
				if (!cell.IsSelected)
				{
					DependencyObjectExtensions.FindParentOfType<DataGridRow>(cell).IsSelected = true;
					return;
				}
				if (!cell.IsEditing)
					LocaleEntriesDataGrid.BeginEdit();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LocaleEntriesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems != null)
				LocaleEntriesDataGrid.BeginEdit();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LocaleEntriesDataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			// Non-template columns, and templates without a TextBox, are left to the grid's
			// default editing.
			if (!(e.Column is DataGridTemplateColumn))
				return;
			var textbox = e.EditingElement.FindChildOfType<TextBox>();
			if (textbox is null)
				return;
			textbox.Focus();
			((DataGrid)sender).BeginEdit();
		}
	}
}
