/*
 * Draws a file-system icon as a FrameworkElement, taken either from a fixed set of known images or
 * from a file name. Every dependency property is registered with AffectsRender, so changing any of
 * them invalidates the visual and OnRender runs again. OnRender picks an ImageSource from
 * FileSystemImageSources based on Icon, FileName, Size and IncludeOverlay. It optionally passes
 * the image through the overridable ApplyCurrentTheme, then stretches it over the element's actual
 * size.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace EvneVex.UI.Imaging
{
    public class ShellIcon : FrameworkElement
    {
        /// <summary>
        /// Takes precedence over Icon: when FileName is non-empty, Icon must stay None or rendering
        /// throws.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register(nameof(FileName),
                typeof(string),
                typeof(ShellIcon),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to Colors.Gray; like the other properties, setting it invalidates rendering.
        /// </summary>
        public static readonly DependencyProperty GrayscaleBiasColorProperty =
            DependencyProperty.Register(nameof(GrayscaleBiasColor),
                typeof(Color),
                typeof(ShellIcon),
                new FrameworkPropertyMetadata(Colors.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to None, which only works together with a non-empty FileName.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon),
                typeof(KnownFileSystemImages),
                typeof(ShellIcon),
                new FrameworkPropertyMetadata(KnownFileSystemImages.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IncludeOverlayProperty =
            DependencyProperty.Register(nameof(IncludeOverlay),
            typeof(bool),
            typeof(ShellIcon),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Only Small is tested when rendering; any other value selects the large image.
        /// </summary>
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register(nameof(Size),
                typeof(FileSystemImageSize),
                typeof(ShellIcon),
                new FrameworkPropertyMetadata(FileSystemImageSize.Small, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to true, so ApplyCurrentTheme is called on every render unless this is turned
        /// off.
        /// </summary>
        public static readonly DependencyProperty IsThemedProperty =
            DependencyProperty.Register(nameof(IsThemed),
            typeof(bool),
            typeof(ShellIcon),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        public Color GrayscaleBiasColor
        {
            get => (Color)GetValue(GrayscaleBiasColorProperty);
            set => SetValue(GrayscaleBiasColorProperty, value);
        }

        public KnownFileSystemImages Icon
        {
            get => (KnownFileSystemImages)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public bool IncludeOverlay
        {
            get => (bool)GetValue(IncludeOverlayProperty);
            set => SetValue(IncludeOverlayProperty, value);
        }

        public FileSystemImageSize Size
        {
            get => (FileSystemImageSize)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public bool IsThemed
        {
            get => (bool)GetValue(IsThemedProperty);
            set => SetValue(IsThemedProperty, value);
        }

        /// <summary>
        /// Hook for derived classes to recolor the chosen image; the base returns it unchanged, so
        /// IsThemed has no visible effect here.
        /// </summary>
        protected virtual ImageSource ApplyCurrentTheme(ImageSource image)
        {
            return image;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ImageSource imageSource;
            // Null and empty FileName are treated alike, and both fall through to the choice made
            // by Icon.
            if (String.IsNullOrEmpty(FileName))
            {
                // Each known icon picks one of four images based on overlay and size; for example,
                // FolderOpen with IncludeOverlay true and Size Small gives
                // SmallFolderOpenIconWithOverlay.
                switch (Icon)
                {
                    case KnownFileSystemImages.GenericFile:
                        imageSource = IncludeOverlay ?
                            (Size == FileSystemImageSize.Small ?
                            FileSystemImageSources.SmallGenericFileIconWithOverlay :
                            FileSystemImageSources.LargeGenericFileIconWithOverlay) :
                            (Size == FileSystemImageSize.Small ?
                            FileSystemImageSources.SmallGenericFileIcon :
                            FileSystemImageSources.LargeGenericFileIcon);
                        break;
                    case KnownFileSystemImages.FolderOpen:
                        imageSource = IncludeOverlay ?
                            (Size == FileSystemImageSize.Small ?
                            FileSystemImageSources.SmallFolderOpenIconWithOverlay :
                            FileSystemImageSources.LargeFolderOpenIconWithOverlay) :
                            (Size == FileSystemImageSize.Small ?
                            FileSystemImageSources.SmallFolderOpenIcon :
                            FileSystemImageSources.LargeFolderOpenIcon);
                        break;
                    case KnownFileSystemImages.FolderClosed:
                        imageSource = IncludeOverlay ?
                            (Size == FileSystemImageSize.Small ?
                            FileSystemImageSources.SmallFolderClosedIconWithOverlay :
                            FileSystemImageSources.LargeFolderClosedIconWithOverlay) :
                            (Size == FileSystemImageSize.Small ?
                            FileSystemImageSources.SmallFolderClosedIcon :
                            FileSystemImageSources.LargeFolderClosedIcon);
                        break;
                    default:
                        // None also reaches this default, so an element with neither FileName nor
                        // Icon set throws during rendering.
                        throw new InvalidOperationException("Unknown file system image: " + Icon.ToString());
                }
            }
            else if (Icon == KnownFileSystemImages.None)
            {
                // Only the name part is passed, so a FileName like C:\dir\a.txt is looked up as
                // a.txt.
                imageSource = Size == FileSystemImageSize.Small ?
                    FileSystemImageSources.GetSmallFileIcon(Path.GetFileName(FileName), IncludeOverlay) :
                    FileSystemImageSources.GetLargeFileIcon(Path.GetFileName(FileName), IncludeOverlay);
            }
            else
            {
                // Reached when FileName and a non-None Icon are both set; the two are mutually
                // exclusive.
                throw new InvalidOperationException("Either the FileName property or the Icon property must be set to render a shell icon.");
            }

            // The image is scaled to fill the arranged size; with zero ActualWidth or ActualHeight
            // it draws into an empty rectangle.
            var rect = new Rect(0, 0, ActualWidth, ActualHeight);
            if (IsThemed)
            {
                imageSource = ApplyCurrentTheme(imageSource);
            }
            drawingContext.DrawImage(imageSource, rect);
        }
    }
}
