/*
 * Declares a WPF button that carries a default image, a hover image, a caption and caption-layout
 * settings as dependency properties. Each CLR property is a thin wrapper over GetValue and
 * SetValue. The static constructor redirects the default style key so that the theme style for
 * this type is the one applied. Nothing in the class reads these values. Any hover swap, icon
 * placement or trimming therefore depends entirely on how that style uses them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Renravel.Infrastructure.Utility;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// Derives from Button, so Click, Command and the pressed state come from the base class
    /// unchanged.
    /// </summary>
    public class RenravelImageButton : Button
    {
        /// <summary>
        /// Both image properties start as null, so anything bound to an unset image shows nothing.
        /// </summary>
        public static readonly DependencyProperty DefaultImageSourceProperty = DependencyProperty.Register("DefaultImageSource", typeof(ImageSource), typeof(RenravelImageButton), new PropertyMetadata(null));

        public static readonly DependencyProperty HoverForegroundProperty = DependencyProperty.Register("HoverForeground", typeof(Brush), typeof(RenravelImageButton), new PropertyMetadata(null));

        public static readonly DependencyProperty HoverImageSourceProperty = DependencyProperty.Register("HoverImageSource", typeof(ImageSource), typeof(RenravelImageButton), new PropertyMetadata(null));

        /// <summary>
        /// Icon sizes start at 0.0, not NaN. A binding that passes them straight to Width or Height
        /// therefore gives a zero-sized icon until they are set.
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register("IconHeight", typeof(Double), typeof(RenravelImageButton), new PropertyMetadata(0.0));

        /// <summary>
        /// Defaults to Dock.Left; any of the four Dock values can be stored, with no check here on
        /// which one is chosen.
        /// </summary>
        public static readonly DependencyProperty IconPositionProperty = DependencyProperty.Register("IconPosition", typeof(Dock), typeof(RenravelImageButton), new PropertyMetadata(Dock.Left));

        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register("IconWidth", typeof(Double), typeof(RenravelImageButton), new PropertyMetadata(0.0));

        /// <summary>
        /// IsActive has no change callback, so setting it does nothing beyond what bindings or
        /// triggers on it do.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(Boolean), typeof(RenravelImageButton), new PropertyMetadata(false));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(RenravelImageButton), new PropertyMetadata(null));

        /// <summary>
        /// Trimming starts disabled, with location None, width 0.0 and a null delimiter. No
        /// validation links these four values, so enabling trimming leaves the width at 0.0 until
        /// it is set too.
        /// </summary>
        public static readonly DependencyProperty TextTrimmingEnabledProperty = DependencyProperty.Register("TextTrimmingEnabled", typeof(Boolean), typeof(RenravelImageButton), new PropertyMetadata(false));

        public static readonly DependencyProperty TextTrimmingLocationTypeProperty = DependencyProperty.Register("TextTrimmingLocationType", typeof(TextTrimmingLocationType), typeof(RenravelImageButton), new PropertyMetadata(TextTrimmingLocationType.None));

        /// <summary>
        /// The default is written 0.0 because a metadata default must match the registered Double
        /// type. An int literal 0 would make Register throw when the class is first used.
        /// </summary>
        public static readonly DependencyProperty TextTrimmingWidthProperty = DependencyProperty.Register("TextTrimmingWidth", typeof(Double), typeof(RenravelImageButton), new PropertyMetadata(0.0));

        public static readonly DependencyProperty TextTrimmingWordDelimiterProperty = DependencyProperty.Register("TextTrimmingWordDelimiter", typeof(String), typeof(RenravelImageButton), new PropertyMetadata(null));

        /// <summary>
        /// Wrapping defaults to WrapWithOverflow rather than NoWrap, so long captions wrap unless
        /// the caller changes it.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(RenravelImageButton), new PropertyMetadata(TextWrapping.WrapWithOverflow));

        static RenravelImageButton()
        {
            // Points the default style key at this type so WPF looks up a style for
            // RenravelImageButton rather than the plain Button style; without it none of the
            // properties below would be shown.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelImageButton), new FrameworkPropertyMetadata(typeof(RenravelImageButton)));
        }

        /// <summary>
        /// Each getter casts the stored object straight to the registered type. SetValue refuses
        /// values of any other type, so the cast holds as long as the wrapper and the registration
        /// name the same type.
        /// </summary>
        public Double TextTrimmingWidth
        {
            get { return (Double)GetValue(TextTrimmingWidthProperty); }
            set { SetValue(TextTrimmingWidthProperty, value); }
        }

        public TextTrimmingLocationType TextTrimmingLocationType
        {
            get { return (TextTrimmingLocationType)GetValue(TextTrimmingLocationTypeProperty); }
            set { SetValue(TextTrimmingLocationTypeProperty, value); }
        }

        public Double IconHeight
        {
            get { return (Double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        public Double IconWidth
        {
            get { return (Double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public Boolean TextTrimmingEnabled
        {
            get { return (Boolean)GetValue(TextTrimmingEnabledProperty); }
            set { SetValue(TextTrimmingEnabledProperty, value); }
        }

        public String TextTrimmingWordDelimiter
        {
            get { return (String)GetValue(TextTrimmingWordDelimiterProperty); }
            set { SetValue(TextTrimmingWordDelimiterProperty, value); }
        }

        public Dock IconPosition
        {
            get { return (Dock)GetValue(IconPositionProperty); }
            set { SetValue(IconPositionProperty, value); }
        }

        public Boolean IsActive
        {
            get { return (Boolean)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public Brush HoverForeground
        {
            get { return (Brush)GetValue(HoverForegroundProperty); }
            set { SetValue(HoverForegroundProperty, value); }
        }

        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The wrappers are declared in a different order from the fields. The order has no effect,
        /// since each wrapper is tied to its value only by the property object it passes.
        /// </summary>
        public ImageSource HoverImageSource
        {
            get { return (ImageSource)GetValue(HoverImageSourceProperty); }
            set { SetValue(HoverImageSourceProperty, value); }
        }

        public ImageSource DefaultImageSource
        {
            get { return (ImageSource)GetValue(DefaultImageSourceProperty); }
            set { SetValue(DefaultImageSourceProperty, value); }
        }
    }
}
