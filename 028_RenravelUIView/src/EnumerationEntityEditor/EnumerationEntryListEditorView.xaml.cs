/*
 * Hosts a data grid of enumeration entries and links it to its view model through DataContext. On
 * the grid's first load, its text columns get shared cell and editing styles and a star-width
 * button column is added, and a flag keeps this to one run. As each cell edit ends, the row's item
 * goes to the view model for validation. The expand button moves this control between the tab's
 * entry-list host and the editor's expanded host, then runs the view model's expand command.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EnumerationEntityEditor
{
	/// <summary>
	/// Interaction logic for EnumerationEntryListEditorView.xaml
	/// </summary>
	public partial class EnumerationEntryListEditorView : ViewUserControlBase, IEnumerationEntryListEditorView
	{
		#region Fields

		/// <summary>
		/// Set at the end of OnDataGridLoaded. Loaded fires again when the control is moved to
		/// another host, as the expand button does, and without this flag a second button column
		/// would be appended.
		/// </summary>
		private bool columnsInitialized;
		/// <summary>
		/// The host this control was taken from on expand, kept so that collapsing can put the
		/// control back there. It stays null until the first expand finds that host.
		/// </summary>
		private ContentControl entryListContentControl;

		#endregion // Fields

		#region Constructor

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EnumerationEntryListEditorView()
		{
			InitializeComponent();
		}

		#endregion Constructor

		public IEnumerationEntryListEditorViewModel ViewModel
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return (IEnumerationEntryListEditorViewModel)DataContext; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// The same model given again is ignored, so View is not reassigned.
				if (Object.Equals(ViewModel, value))
					return;
				DataContext = value;
				value.View = this;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDataGridLoaded(object sender, RoutedEventArgs e)
		{
			if (columnsInitialized)
				return;

			// TryFindResource yields null for a missing key, and the Style cast below then sets
			// that style to null rather than throwing.
			object cellStyle = TryFindResource("DataGridPropertyColumnCellStyle");
			object editingStyle = TryFindResource("DataGridPropertyColumnElementEditingStyle");
			foreach (DataGridColumn column in EnumerationListEditorDataGrid.Columns)
			{
				DataGridTextColumn textColumn = column as DataGridTextColumn;
				if (textColumn != null)
				{
					textColumn.CellStyle = (Style)cellStyle;
					textColumn.EditingElementStyle = (Style)editingStyle;
				}
			}

			// Unlike the lookups above, FindResource throws for a missing key; the 'as' casts only
			// turn a resource of another type into null.
			DataTemplate buttonTemplate = FindResource("ImageButtonCellTemplate") as DataTemplate;
			// The empty header marks this as the button column, and OnCurrentCellChanged relies on
			// it to skip entering edit mode there.
			DataGridTemplateColumn buttonColumn = new DataGridTemplateColumn
			{
				Header = string.Empty,
				Width = new DataGridLength(1d, DataGridLengthUnitType.Star),
				CellTemplate = buttonTemplate,
				CellStyle = FindResource("ImageButtonCellStyle") as Style
			};
			EnumerationListEditorDataGrid.Columns.Add(buttonColumn);
			EnumerationListEditorDataGrid.BeginEdit();
			columnsInitialized = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			((EnumerationEntryListEditorViewModel)ViewModel).ValidatePropertyUpdate((EnumerationEntryViewItem)e.Row.Item);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCurrentCellChanged(object sender, EventArgs e)
		{
			// Convert.ToString turns a null header into an empty string, so both the button column
			// and any column without a header are skipped.
			if (EnumerationListEditorDataGrid.CurrentColumn != null && Convert.ToString(EnumerationListEditorDataGrid.CurrentColumn.Header) != string.Empty)
			{
				EnumerationListEditorDataGrid.BeginEdit();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnExpandButtonClick(object sender, RoutedEventArgs e)
		{
			// The state is read before the command runs, so IsExpanded still describes the state
			// being left.
			if (!ViewModel.IsExpanded)
			{
				// The entry-list host is searched for below the enclosing TabControl, while the
				// expanded host is found by name in the enclosing EnumerationEntityEditorView.
				TabControl tabControl = this.FindParentOfType<TabControl>();
				entryListContentControl = tabControl.FindChildByName<ContentControl>("EnumerationEntryListContentControl");
				if (entryListContentControl != null)
				{
					EnumerationEntityEditorView editorView = this.FindParentOfType<EnumerationEntityEditorView>();
					// The control is detached first because a WPF element can be the content of
					// only one parent at a time.
					entryListContentControl.Content = null;
					ContentControl expandedControl = editorView.FindName("EnumerationEntityEditorExpandedTabControl") as ContentControl;
					if (expandedControl != null)
					{
						expandedControl.Content = this;
					}
				}
			}
			else
			{
				// To collapse, the expanded host is emptied first and the control is then restored
				// to the host saved on expand.
				ContentControl expandedControl = this.FindParentOfType<EnumerationEntityEditorView>().FindName("EnumerationEntityEditorExpandedTabControl") as ContentControl;
				if (expandedControl != null)
				{
					expandedControl.Content = null;
					if (entryListContentControl != null)
					{
						entryListContentControl.Content = this;
					}
				}
			}
			// The command runs in both branches, even when no host was found and nothing moved.
			ViewModel.ExpandCommand.Execute();
		}
	}
}
