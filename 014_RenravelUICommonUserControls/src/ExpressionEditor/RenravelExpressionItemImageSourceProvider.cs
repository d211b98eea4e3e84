using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Renravel.Common.Utility;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{

    /// <summary>
    /// An implementation of the <see cref="IImageSourceProvider"/> interface that provides
    /// images from the Products/SyntaxEditor/Images subfolder.
    /// </summary>
    public class RenravelExpressionItemImageSourceProvider : IImageSourceProvider, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The {0} slot takes the CommonImageKind name, so CommonImageKind.Namespace resolves to
        /// Namespace16.png inside the SyntaxEditor assembly resources.
        /// </summary>
        private static readonly String BaseImagesAssemblyUriString = @"pack://application:,,,/ActiproSoftware.SyntaxEditor.Wpf;component/Products/SyntaxEditor/Images/Classic/{0}16.png";

        private ImageSource imageSource;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the type of image to provide.
        /// </summary>
        /// <value>The type of image to provide.</value>
        public CommonImageKind ImageType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenravelExpressionItemImageSourceProvider"/> class.
        /// </summary>
        /// <param name="imageType">The type of image to provide.</param>
        public RenravelExpressionItemImageSourceProvider(CommonImageKind imageType)
        {
            this.ImageType = imageType;
        }

        /// <summary>
        /// Gets an image source.
        /// </summary>
        /// <returns>The image source.</returns>
        public ImageSource GetImageSource()
        {
            // The image is loaded once on first request and cached; later calls return the same
            // instance until Dispose clears it.
            if (imageSource == null)
            {
                // Convert.ToString on an enum yields its member name, which must match an existing
                // resource file name or loading the pack URI fails.
                imageSource = BitmapUtil.LoadImageFromUri(new Uri(String.Format(BaseImagesAssemblyUriString, Convert.ToString(ImageType))));
            }
            return imageSource;
        }

        public void Dispose()
        {
            // Only drops the cached image; a later GetImageSource call reloads it, so the provider
            // stays usable after Dispose.
            imageSource = null;
        }
    }
}
