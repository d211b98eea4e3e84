namespace Renravel.UI.View.ProjectChooser
{
    using System.ComponentModel;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Defines the view model for the project chooser menu item
    /// </summary>
    public interface IProjectChooserMenuItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the image to display when the command is active
        /// </summary>
        BitmapImage ActiveImage { get; set; }

        /// <summary>
        /// Gets or sets the image to display when the command is inactive
        /// </summary>
        BitmapImage DefaultImage { get; set; }

        /// <summary>
        /// Gets or sets the title 
        /// </summary>
        string Title { get; set; }
    }
}
