/*
 * Extends the diagramming library's node tool with two images and a label text, all dependency
 * properties defaulting to null, so they can be bound or styled. The constructor also turns drag
 * resizing off for every instance.
 */
namespace Renravel.UI.Common.UserControls.Shapes
{
    using System.Windows;
    using System.Windows.Media;
    using Mindscape.WpfDiagramming;

    public class ShapeToolboxItem : DiagramNodeTool
    {
        /// <summary>
        /// ActiveImageSource and DefaultImageSource are only stored here; which one is shown is
        /// left to whatever binds to them.
        /// </summary>
        public static readonly DependencyProperty ActiveImageSourceProperty;
        public static readonly DependencyProperty DefaultImageSourceProperty;
        public static readonly DependencyProperty IconLabelTextProperty;

        public string IconLabelText
        {
            get => (string)GetValue(IconLabelTextProperty);
            set => SetValue(IconLabelTextProperty, value);
        }

        public ImageSource ActiveImageSource
        {
            get => (ImageSource)GetValue(ActiveImageSourceProperty);
            set => SetValue(ActiveImageSourceProperty, value);
        }

        public ImageSource DefaultImageSource
        {
            get => (ImageSource)GetValue(DefaultImageSourceProperty);
            set => SetValue(DefaultImageSourceProperty, value);
        }

        static ShapeToolboxItem()
        {
            ActiveImageSourceProperty = DependencyProperty.Register(
                nameof(ActiveImageSource),
                typeof(ImageSource),
                typeof(ShapeToolboxItem),
                new PropertyMetadata(null));

            DefaultImageSourceProperty = DependencyProperty.Register(
                nameof(DefaultImageSource),
                typeof(ImageSource),
                typeof(ShapeToolboxItem),
                new PropertyMetadata(null));

            IconLabelTextProperty = DependencyProperty.Register(
                nameof(IconLabelText),
                typeof(string),
                typeof(ShapeToolboxItem),
                new PropertyMetadata(null));
        }

        public ShapeToolboxItem()
        {
            // Because this is set in the constructor, each item starts with drag resizing off; a
            // value given in XAML is applied after construction and can still override it.
            IsDragResizeEnabled = false;
        }
    }
}
