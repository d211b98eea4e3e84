namespace Renravel.UI.View.ProjectChooser
{
	using System.ComponentModel;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;

	/// <summary>
	/// Represents the project chooser menu item.
	/// </summary>
	/// <seealso cref="INotifyPropertyChanged" />
	public class ProjectChooserMenuItem : INotifyPropertyChanged
	{
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets or sets the mouse left click command.
		/// </summary>
		/// <value>The command.</value>
		public ICommand OnClickCommand { get; set; }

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
