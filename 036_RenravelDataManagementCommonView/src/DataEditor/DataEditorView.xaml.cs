/*
 * Code-behind that routes data editor grid events and row button clicks to the view model held in
 * DataContext. Row buttons supply their data entry item and property id through
 * DataEditorButtonExtensions. Current-cell changes open edit mode where the column allows it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.DataManagement.Common.View.DataEditor;

public partial class DataEditorView : ViewUserControlBase, IDataEditorView, IView
{
	public IDataEditorViewModel ViewModel
	{
		get
		{
			return (IDataEditorViewModel)base.DataContext;
		}
		set
		{
			base.DataContext = value;
		}
	}

	public DataEditorView()
	{
		InitializeComponent();
	}

	private void OnRelatedEntityTableViewClicked(object sender, RoutedEventArgs e)
	{
		Renravel.UI.Common.UserControls.RenravelImageButton obj = sender as Renravel.UI.Common.UserControls.RenravelImageButton;
		if (obj != null)
		{
			DataEntryViewItem dataEntryViewItem = DataEditorButtonExtensions.GetDataEntryViewItem(obj);
			Renravel.Common.Identifiers.Identifier propertyId = DataEditorButtonExtensions.GetPropertyId(obj);
			ViewModel.NavigateToRelatedEntityTable(dataEntryViewItem.DataEntry, propertyId);
		}
	}

	private void OnDataGridBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
	{
		// Cancelling here keeps the grid out of edit mode, so HandleBeginningEdit runs only for an
		// editable view model.
		if (ViewModel.IsReadOnly)
		{
			e.Cancel = true;
		}
		else
		{
			ViewModel.HandleBeginningEdit();
		}
	}

	private void OnCurrentCellChanged(object sender, EventArgs e)
	{
		if (DataEditorDataGrid.CurrentColumn == null)
		{
			return;
		}
		// Non-template columns start editing as soon as a cell becomes current. Template columns
		// start editing only when their IsEditModeEnabled value is true, so an unset null value
		// leaves the cell unedited.
		if (!(DataEditorDataGrid.CurrentColumn is DataGridTemplateColumn dataGridTemplateColumn))
		{
			DataEditorDataGrid.BeginEdit();
			return;
		}
		object value = dataGridTemplateColumn.GetValue(DataGridTemplateColumnProperties.IsEditModeEnabledProperty);
		if (value != null && (bool)value)
		{
			DataEditorDataGrid.BeginEdit();
		}
	}

	private void OnRowEditEnd(object sender, DataGridCellEditEndingEventArgs e)
	{
		// Validates the row's binding group without pushing values to the source.
		e.Row.BindingGroup.ValidateWithoutUpdate();
	}

	private void OnDeleteClicked(object sender, RoutedEventArgs e)
	{
		Renravel.UI.Common.UserControls.RenravelImageButton obj = sender as Renravel.UI.Common.UserControls.RenravelImageButton;
		if (obj != null)
		{
			DataEntryViewItem dataEntry = DataEditorButtonExtensions.GetDataEntryViewItem(obj);
			ViewModel.DeleteDataEntry(dataEntry);
		}
	}
}
