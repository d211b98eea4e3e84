/*
 * Holds one tile of the resource view: its image, its caption and the ThemeResource it was built
 * from. Each setter compares the new value with the current one and raises PropertyChanged only on
 * a change. Assigning the same value again therefore notifies no one.
 */
namespace Renravel.UI.View.ResourceEditor
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Media.Imaging;

    using MiriRa.View;

    using PropertyChanged;

    public class Thumbnail : INotifyPropertyChanged
    {
        /// <summary>
        /// Either a thumbnail made from the file on disk or the shared generic file icon, as
        /// CreateThumbnail in the view model chooses.
        /// </summary>
        private BitmapImage thumbnailImage;
        private string title;
        /// <summary>
        /// The resource the tile was made from, set by CreateThumbnail together with the image and
        /// title.
        /// </summary>
        private ThemeResource resource;

        public event PropertyChangedEventHandler PropertyChanged;

        public BitmapImage ThumbnailImage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.thumbnailImage; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(this.thumbnailImage, value))
                {
                    return;
                }

                this.thumbnailImage = value;
                this.OnPropertyChanged(nameof(this.ThumbnailImage));
            }
        }

        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.title; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // string.Equals compares ordinally, so titles that differ only in case count as a
                // change and raise a notification.
                if (string.Equals(this.title, value))
                {
                    return;
                }

                this.title = value;
                this.OnPropertyChanged(nameof(this.Title));
            }
        }

        public ThemeResource Resource
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.resource; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(this.resource, value))
                {
                    return;
                }

                this.resource = value;
                this.OnPropertyChanged(nameof(this.Resource));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler before the null check keeps a concurrent unsubscribe from
            // leaving a null delegate to be called.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
