/*
 * Check box with three extra dependency properties, background mode, content foreground and
 * content margin, that can be set in XAML, bound or styled. The class itself never reads them.
 */
namespace Renravel.UI.Common.UserControls;

#region

using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#endregion

public class RenravelCheckBox : CheckBox
{
    public static readonly DependencyProperty BackgroundModeProperty;
    public static readonly DependencyProperty ContentForegroundProperty;
    public static readonly DependencyProperty ContentMarginProperty;

    /// <summary>
    /// The defaults are Dark background mode, a null content foreground and a zero margin. No
    /// change callbacks are registered, so these values matter only to templates or styles that
    /// bind to them. No default style key is overridden here, so the CheckBox theme style applies
    /// unless a style targets this type.
    /// </summary>
    static RenravelCheckBox()
    {
        BackgroundModeProperty = DependencyProperty.Register("BackgroundMode", typeof(BackgroundMode), typeof(RenravelCheckBox), new PropertyMetadata(BackgroundMode.Dark));
        ContentForegroundProperty = DependencyProperty.Register("ContentForeground", typeof(Brush), typeof(RenravelCheckBox), new PropertyMetadata(default(Brush)));
        ContentMarginProperty = DependencyProperty.Register("ContentMargin", typeof(Thickness), typeof(RenravelCheckBox), new PropertyMetadata(default(Thickness)));
    }

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    public RenravelCheckBox()
    {
    }

    /// <summary>
    /// Background mode.
    /// </summary>
    public BackgroundMode BackgroundMode
    {
        get => (BackgroundMode)this.GetValue(BackgroundModeProperty);
        set => this.SetValue(BackgroundModeProperty, value);
    }

    /// <summary>
    /// Content margin.
    /// </summary>
    public Thickness ContentMargin
    {
        get => (Thickness)this.GetValue(ContentMarginProperty);
        set => this.SetValue(ContentMarginProperty, value);
    }

    /// <summary>
    /// Content foreground.
    /// </summary>
    public Brush? ContentForeground
    {
        get => (Brush?)this.GetValue(ContentForegroundProperty);
        set => this.SetValue(ContentForegroundProperty, value);
    }
}
