/*
 * Shows a left and a right content area, and slides the template part named ContentLeft out of
 * view when SubMenuVisible turns true. The property-changed callback reads the part's current
 * width and animates the part's left margin to that negative amount, or back to zero, over 200
 * milliseconds. The part is fetched in OnApplyTemplate, so the slide works only after the template
 * has been applied.
 */
namespace Renravel.UI.Common.UserControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public class RenravelSlideMenu : Control
    {
        public static readonly DependencyProperty LeftContentProperty =
            DependencyProperty.Register("LeftContent",
                                        typeof(object),
                                        typeof(RenravelSlideMenu),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty RightContentProperty =
            DependencyProperty.Register("RightContent",
                                        typeof(object),
                                        typeof(RenravelSlideMenu),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty SubMenuVisibleProperty =
            DependencyProperty.Register("SubMenuVisible",
                                        typeof(bool),
                                        typeof(RenravelSlideMenu),
                                        new FrameworkPropertyMetadata(false,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      SubMenuVisibilityChangedCallback));

        /// <summary>
        /// Cached template part whose Margin is animated; it is null until the template is applied.
        /// </summary>
        private Control slidingContent;

        public object RightContent
        {
            get => GetValue(RightContentProperty);
            set => SetValue(RightContentProperty, value);
        }

        public object LeftContent
        {
            get => GetValue(LeftContentProperty);
            set => SetValue(LeftContentProperty, value);
        }

        public bool SubMenuVisible
        {
            get => (bool)GetValue(SubMenuVisibleProperty);
            set => SetValue(SubMenuVisibleProperty, value);
        }

        static RenravelSlideMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelSlideMenu), new FrameworkPropertyMetadata(typeof(RenravelSlideMenu)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Must be named ContentLeft in the template; the callback below skips the animation
            // while this field is null.
            slidingContent = (Control)GetTemplateChild("ContentLeft");
        }

        private static void SubMenuVisibilityChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var slideMenu = (RenravelSlideMenu)o;
            if (slideMenu.slidingContent == null)
            {
                return;
            }
            // Example: with ContentLeft 250 wide, showing the sub menu targets a margin of
            // (-250,0,0,0), moving the part 250 pixels left; hiding it targets zero. The width is
            // read when the value changes, so a resize while the sub menu is open is not followed.
            var rightMargin = slideMenu.SubMenuVisible ? new Thickness(-slideMenu.slidingContent.ActualWidth, 0, 0, 0) : new Thickness(0);
            // The animation holds its end value, so it overrides any local Margin until another
            // animation replaces it.
            slideMenu.slidingContent.BeginAnimation(MarginProperty, new ThicknessAnimation(rightMargin, new Duration(TimeSpan.FromMilliseconds(200))));
        }
    }
}
