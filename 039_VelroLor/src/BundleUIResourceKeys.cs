/*
 * Names keys for the bundle UI's styles, templates and brushes as an enum.
 */
namespace VelroLor
{
    public enum BundleUIResourceKeys
    {
        /// <summary>
        /// Only this member has an explicit value, so the rest count up by one to 12.
        /// </summary>
        ControlPanelStyle = 0,
        ScrollBarStyle,
        VerticalScrollBarControlTemplate,
        VerticalScrollBarLineButtonStyle,
        VerticalScrollBarPageButtonStyle,
        VerticalScrollBarThumbStyle,
        WindowButtonStyle,
        ControlPanelBrush,
        VerticalScrollBarDisabledForegroundBrush,
        VerticalScrollBarNormalBorderBrush,
        VerticalScrollBarPressedBrush,
        VerticalScrollBarHorizontalNormalBrush,
        VerticalScrollBarHorizontalNormalBorderBrush
    }
}
