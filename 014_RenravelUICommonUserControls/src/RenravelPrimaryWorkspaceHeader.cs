/*
 * Defines a content control for a workspace header whose look comes entirely from its default
 * style, which the static constructor selects. It adds two bindable values for that style to read:
 * an optional DataTemplate for an icon, and a flag for showing a close button that starts false.
 */
namespace Renravel.UI.Common.UserControls
{
    using System.Windows;
    using System.Windows.Controls;

    public class RenravelPrimaryWorkspaceHeader : ContentControl
    {
        public static readonly DependencyProperty DisplayCloseButtonProperty =
            DependencyProperty.Register("DisplayCloseButton",
                                        typeof(bool),
                                        typeof(RenravelPrimaryWorkspaceHeader),
                                        new PropertyMetadata(false));

        public static readonly DependencyProperty IconTemplateProperty =
            DependencyProperty.Register("IconTemplate",
                                        typeof(DataTemplate),
                                        typeof(RenravelPrimaryWorkspaceHeader),
                                        new PropertyMetadata(null));

        public DataTemplate IconTemplate
        {
            get => (DataTemplate)GetValue(IconTemplateProperty);
            set => SetValue(IconTemplateProperty, value);
        }

        public bool DisplayCloseButton
        {
            get => (bool)GetValue(DisplayCloseButtonProperty);
            set => SetValue(DisplayCloseButtonProperty, value);
        }

        /// <summary>
        /// Pointing the default style key at this type makes the theme style for
        /// RenravelPrimaryWorkspaceHeader apply instead of the one for ContentControl.
        /// </summary>
        static RenravelPrimaryWorkspaceHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelPrimaryWorkspaceHeader),
                                                     new FrameworkPropertyMetadata(typeof(RenravelPrimaryWorkspaceHeader)));
        }
    }
}
