using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Renravel.Infrastructure.Composition;
using System.Windows.Controls;

namespace Renravel.UI.View.ProcessEditor
{
	/// <summary>
	/// Interaction logic for RetrieveEventParametersNodeEditorView.xaml
	/// </summary>
	public partial class RetrieveEventParametersNodeEditorView : ViewUserControlBase, IRetrieveEventParametersNodeEditorView
	{
		#region Properties

		/// <summary>
		/// Gets or sets the view model for the view
		/// </summary>
		/// <value>
		/// The view model for the view
		/// </value>
		public IRetrieveEventParametersNodeEditorViewModel ViewModel
		{
			// The view model lives in DataContext, so bindings in the XAML resolve against it; the
			// cast throws if DataContext holds another type.
			get { return (IRetrieveEventParametersNodeEditorViewModel)DataContext; }
			set
			{
				// Assigning the same instance again returns early, so no change notification is
				// raised for it.
				if (Equals(ViewModel, value))
					return;

				DataContext = value;
				OnPropertyChanged (() => ViewModel);
			}
		}

		#endregion
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the RetrieveEventParametersNodeEditorView class.
		/// </summary>
		public RetrieveEventParametersNodeEditorView()
		{
			InitializeComponent();
		}

		#endregion
	}
}
