/*
 * WPF user control for the tag list editor whose ViewModel is simply its DataContext, cast on each
 * read.
 */
using System.Windows;
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.EntityEditor
{
	public partial class TagListEditorView : ViewUserControlBase, ITagListEditorView
	{

		#region Public properties

		public ITagListEditorViewModelBase ViewModel
		{
			// A DataContext of any other type makes this cast throw.
			get { return (ITagListEditorViewModelBase) DataContext; }
			set
			{
				if (Equals(ViewModel, value))
				{
					return;
				}

				DataContext = value;
				OnViewModelChanged();
			}
		}

		#endregion


		#region Construction
		/// <summary>
		/// Constructs the user control.
		/// </summary>
		public TagListEditorView()
		{
			InitializeComponent();
		}
		#endregion

	}

}
