namespace Renravel.UI.View.ProjectEditor
{
	using System.Linq.Expressions;
	using System.Windows.Controls;
	using Renravel.Infrastructure.Composition;
	using MiriRa;
	using Prism.Logging;
	using IUnityContainer = Unity.IUnityContainer;
	using Unity.Injection;
	using Unity.Resolution;
	using Unity.Lifetime;

	/// <summary>
	/// Interaction logic for ProjectModelSelectorView.xaml
	/// </summary>
	public partial class ProjectModelSelectorView : ViewUserControlBase, IProjectModelSelectorView
	{

		/// <summary>
		/// Gets the ProjectModelSelectorViewModel, if one has been set as the DataContext.
		/// </summary>
		public IProjectModelSelectorViewModel ViewModel
		{
			// Null when no DataContext is set or it is of another type.
			get { return this.DataContext as IProjectModelSelectorViewModel; }
			set
			{
				// Skip when unchanged so the DataContext and the hosted control are not reset; a
				// null value is allowed and clears both.
				if (!Equals(this.ViewModel, value))
				{
					this.DataContext = value;
					// Read back through the getter so the hosted control gets the same instance as
					// the DataContext.
					this.EntityChooserViewControl.DataContext = this.ViewModel;
				}
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the ProjectModelSelectorView class.
		/// </summary>
		public ProjectModelSelectorView()
		{
			this.InitializeComponent();
		}
	}
}
