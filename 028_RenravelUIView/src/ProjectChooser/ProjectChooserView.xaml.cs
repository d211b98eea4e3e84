namespace Renravel.UI.View.ProjectChooser
{
	using Renravel.Infrastructure.Composition;
	using JetBrains.Annotations;

	/// <summary>
	/// Interaction logic for the project chooser.
	/// </summary>
	/// <seealso cref="IProjectChooserView" />
	public partial class ProjectChooserView : IProjectChooserView
	{
		/// <summary>
		/// Gets or sets the view model.
		/// </summary>
		/// <value>The view model.</value>
		public IProjectChooserViewModel ViewModel
		{
			// The soft cast returns null rather than throwing when the DataContext is another type
			// or is inherited from a parent.
			get => DataContext as IProjectChooserViewModel;
			set => DataContext = value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectChooserView" /> class.
		/// </summary>
		public ProjectChooserView()
		{
			// Must run first so the XAML-named TileLayoutControl exists before anything touches
			// it.
			InitializeComponent();
		}
	}
}
