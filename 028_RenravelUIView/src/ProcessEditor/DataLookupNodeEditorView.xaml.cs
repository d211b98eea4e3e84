using System.Windows;

namespace Renravel.UI.View.ProcessEditor
{
	/// <summary>
	/// Interaction logic for DataLookupNodeEditorView.xaml
	/// </summary>
	public partial class DataLookupNodeEditorView : IDataLookupNodeEditorView
	{
		/// <summary>
		///     Gets or sets the view model.
		/// </summary>
		public IDataLookupNodeEditorViewModel? ViewModel
		{
			// Throws InvalidCastException if DataContext holds another type; a null DataContext
			// returns null.
			get => (IDataLookupNodeEditorViewModel)DataContext;
			set
			{
				// Skips reassigning DataContext and raising PropertyChanged when the same view
				// model is set again.
				if (Equals(ViewModel, value))
					return;

				DataContext = value;
				OnPropertyChanged(nameof(ViewModel));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataLookupNodeEditorView" /> class.
		/// </summary>
		public DataLookupNodeEditorView()
		{
			InitializeComponent();
		}
	}
}
