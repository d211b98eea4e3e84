/*
 * Declares a Control for a shape on a diagram, holding the text, image, padding and flags its
 * template can show; nothing here draws it or lays it out. All values are dependency properties
 * registered in the static constructor, so they can be bound and styled. The default style key
 * override makes WPF look up the control's look in a style keyed by the DiagramShape type.
 */
namespace Renravel.UI.Common.UserControls.Shapes
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class DiagramShape : Control
    {
        public static readonly DependencyProperty HasNavigationMenuItemsProperty;
        public static readonly DependencyProperty ImageSourceProperty;
        public static readonly DependencyProperty IsProcessExecutionShapeProperty;
        public static readonly DependencyProperty TextPaddingProperty;
        public static readonly DependencyProperty TextProperty;

        public bool HasNavigationMenuItems
        {
            get => (bool)GetValue(HasNavigationMenuItemsProperty);
            set => SetValue(HasNavigationMenuItemsProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public bool IsProcessExecutionShape
        {
            get => (bool)GetValue(IsProcessExecutionShapeProperty);
            set => SetValue(IsProcessExecutionShapeProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Thickness TextPadding
        {
            get => (Thickness)GetValue(TextPaddingProperty);
            set => SetValue(TextPaddingProperty, value);
        }

        static DiagramShape()
        {
            HasNavigationMenuItemsProperty =
                DependencyProperty.Register("HasNavigationMenuItems", typeof(bool), typeof(DiagramShape), new PropertyMetadata(false));

            ImageSourceProperty =
                DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(DiagramShape), new PropertyMetadata(null));

            IsProcessExecutionShapeProperty =
                DependencyProperty.Register("IsProcessExecutionShape", typeof(bool), typeof(DiagramShape), new PropertyMetadata(false));

            // The default padding is an all-zero Thickness; Text and ImageSource default to null
            // and both flags default to false.
            TextPaddingProperty =
                DependencyProperty.Register("TextPadding", typeof(Thickness), typeof(DiagramShape), new PropertyMetadata(new Thickness()));

            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DiagramShape), new PropertyMetadata(null));

            // Without this override the control would keep its base class's default style key, and
            // a theme style keyed by DiagramShape would not be applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DiagramShape), new FrameworkPropertyMetadata(typeof(DiagramShape)));
        }
    }
}
