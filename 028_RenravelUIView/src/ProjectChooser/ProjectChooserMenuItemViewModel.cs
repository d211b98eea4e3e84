namespace Renravel.UI.View.ProjectChooser
{
	using Renravel.Infrastructure.Composition;
	using System.ComponentModel;
	using System.Windows.Media.Imaging;

	/// <summary>
	/// View Model schema for the Project Choser Menu Item.
	/// </summary>
	/// <seealso cref="UserControlViewModelBase" />
	/// <seealso cref="IProjectChooserMenuItemViewModel" />
	/// <seealso cref="INotifyPropertyChanged" />
	public class ProjectChooserMenuItemViewModel : UserControlViewModelBase, IProjectChooserMenuItemViewModel
	{
		/// <summary>
		/// Gets or sets the active image.
		/// </summary>
		/// <value>The active image.</value>
		public BitmapImage ActiveImage { get; set; }

		/// <summary>
		/// Gets or sets the default image.
		/// </summary>
		/// <value>The default image.</value>
		public BitmapImage DefaultImage { get; set; }

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title { get; set; }
	}
}
