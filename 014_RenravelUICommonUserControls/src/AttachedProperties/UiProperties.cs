/*
 * Attached properties for general UI elements. IsDisabled is mirrored, inverted, into IsEnabled.
 * VisibleForProjectType uses its coercion callback to show the element only when its value equals
 * the current project's type, and then keeps Visibility pinned to that result. The two image
 * sources and the button text are only stored.
 */
namespace Renravel.UI.Common.UserControls.AttachedProperties
{
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Media;

    using Renravel.Dal.Interface.DataCarrier.Project;
    using MiriRa.Project;

    public static class UiProperties
    {
        public static readonly DependencyProperty HoverImageSourceProperty;
        public static readonly DependencyProperty ImageButtonTextProperty;
        public static readonly DependencyProperty ImageSourceProperty;
        public static readonly DependencyProperty IsDisabledProperty;
        public static readonly DependencyProperty VisibleForProjectTypeProperty;

        static UiProperties()
        {
            HoverImageSourceProperty = DependencyProperty.RegisterAttached("HoverImageSource", typeof(ImageSource), typeof(UiProperties), new PropertyMetadata(null));
            ImageButtonTextProperty = DependencyProperty.RegisterAttached("ImageButtonText", typeof(string), typeof(UiProperties), new PropertyMetadata(null));
            ImageSourceProperty = DependencyProperty.RegisterAttached("ImageSource", typeof(ImageSource), typeof(UiProperties), new PropertyMetadata(null));
            IsDisabledProperty = DependencyProperty.RegisterAttached("IsDisabled", typeof(bool), typeof(UiProperties), new PropertyMetadata(false, OnIsDisabledChanged));
            // There is no change callback; Visibility is altered only inside the coercion
            // callback, which runs when the property is set on an element. Elements that never set
            // it keep their own Visibility.
            VisibleForProjectTypeProperty = DependencyProperty.RegisterAttached("VisibleForProjectType", typeof(ProjectType), typeof(UiProperties),
                new FrameworkPropertyMetadata(default(ProjectType), FrameworkPropertyMetadataOptions.AffectsRender, null, CoerceVisibleForProjectTypeValue));
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetVisibleForProjectType(UIElement element, ProjectType value)
        {
            element.SetValue(VisibleForProjectTypeProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ProjectType GetVisibleForProjectType(UIElement element)
        {
            return (ProjectType)element.GetValue(VisibleForProjectTypeProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetIsDisabled(UIElement element, bool value)
        {
            element.SetValue(IsDisabledProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool GetIsDisabled(UIElement element)
        {
            return (bool)element.GetValue(IsDisabledProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetImageSource(UIElement element, ImageSource value)
        {
            element.SetValue(ImageSourceProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ImageSource GetImageSource(UIElement element)
        {
            return (ImageSource)element.GetValue(ImageSourceProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetHoverImageSource(UIElement element, ImageSource value)
        {
            element.SetValue(HoverImageSourceProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ImageSource GetHoverImageSource(UIElement element)
        {
            return (ImageSource)element.GetValue(HoverImageSourceProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetImageButtonText(UIElement element, string value)
        {
            element.SetValue(ImageButtonTextProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetImageButtonText(UIElement element)
        {
            return (string)element.GetValue(ImageButtonTextProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static object CoerceVisibleForProjectTypeValue(DependencyObject o, object value)
        {
            // The current project type is read at coercion time. If the element asks for the
            // current type it is Visible; any other type makes it Collapsed. A later change of
            // project type is not reflected until the value is coerced again.
            Visibility visibility = (ProjectDefinition.Current.ProjectType == (ProjectType)value) ? Visibility.Visible : Visibility.Collapsed;

            UIElement element = (UIElement)o;
            element.Visibility = visibility;

            // The action passed to AddValueChangedHandler for VisibilityProperty writes the
            // captured visibility back onto the element. A Visibility set elsewhere is therefore
            // overwritten with this result. Each coercion registers one more such action.
            DependencyObjectExtensions.AddValueChangedHandler(UIElement.VisibilityProperty, element, () => element.Visibility = visibility);

            // The value is returned unchanged; the coercion is used only for its effect on
            // Visibility.
            return value;
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnIsDisabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)o;
            // True disables the element and false re-enables it. Because the default is false,
            // IsEnabled is left alone until the property is first changed.
            element.IsEnabled = !(bool)e.NewValue;
        }
    }
}
