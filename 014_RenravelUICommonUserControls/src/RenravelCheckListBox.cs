/*
 * Selector whose items are shown as check boxes, with the Space key flipping the check state of
 * the selected item. Every item is wrapped in a plain ContentControl container. A tunnelling
 * key-up handler, registered in the constructor, toggles IsChecked on the selected item when that
 * item implements ICheckBoxListItem. The other dependency properties carry appearance values for
 * the default style, which the static constructor keys to this type.
 */
namespace Renravel.UI.Common.UserControls;

#region

using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

#endregion

public class RenravelCheckListBox : Selector
{
    public static readonly DependencyProperty CheckBoxDefaultBackgroundModeProperty;
    public static readonly DependencyProperty CheckBoxPaddingProperty;
    public static readonly DependencyProperty CheckBoxSelectedBackgroundModeProperty;
    public static readonly DependencyProperty SelectedBackgroundProperty;

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    static RenravelCheckListBox()
    {
        // Both background modes default to Dark, the padding defaults to zero and the selected
        // background defaults to null.
        CheckBoxDefaultBackgroundModeProperty = DependencyProperty.Register("CheckBoxDefaultBackgroundMode", typeof(BackgroundMode), typeof(RenravelCheckListBox), new PropertyMetadata(BackgroundMode.Dark));
        CheckBoxPaddingProperty = DependencyProperty.Register("CheckBoxPadding", typeof(Thickness), typeof(RenravelCheckListBox), new PropertyMetadata(default(Thickness)));
        CheckBoxSelectedBackgroundModeProperty = DependencyProperty.Register("CheckBoxSelectedBackgroundMode", typeof(BackgroundMode),
                                                                             typeof(RenravelCheckListBox), new PropertyMetadata(BackgroundMode.Dark));
        SelectedBackgroundProperty = DependencyProperty.Register("SelectedBackground", typeof(Brush), typeof(RenravelCheckListBox), new PropertyMetadata(default(Brush)));

        // Makes theme style lookup use the style keyed to this type instead of the Selector
        // default.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelCheckListBox), new FrameworkPropertyMetadata(typeof(RenravelCheckListBox)));
    }

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    public RenravelCheckListBox()
    {
        this.PreviewKeyUp += this.OnPreviewKeyUp;
    }

    /// <summary>
    /// Background mode for selected checkbox entries.
    /// </summary>
    public BackgroundMode CheckBoxSelectedBackgroundMode
    {
        get => (BackgroundMode)this.GetValue(CheckBoxSelectedBackgroundModeProperty);
        set => this.SetValue(CheckBoxSelectedBackgroundModeProperty, value);
    }

    /// <summary>
    /// Background mode for default checkbox entries.
    /// </summary>
    public BackgroundMode CheckBoxDefaultBackgroundMode
    {
        get => (BackgroundMode)this.GetValue(CheckBoxDefaultBackgroundModeProperty);
        set => this.SetValue(CheckBoxDefaultBackgroundModeProperty, value);
    }

    /// <summary>
    /// Checkbox selected background.
    /// </summary>
    public Brush? SelectedBackground
    {
        get => (Brush?)this.GetValue(SelectedBackgroundProperty);
        set => this.SetValue(SelectedBackgroundProperty, value);
    }

    /// <summary>
    /// Padding between checkbox entries.
    /// </summary>
    public Thickness CheckBoxPadding
    {
        get => (Thickness)this.GetValue(CheckBoxPaddingProperty);
        set => this.SetValue(CheckBoxPaddingProperty, value);
    }

    /// <summary>
    /// Every item, even one that is already an element, gets a new ContentControl as its container,
    /// because the next override always returns false.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride() => new ContentControl();

    protected override bool IsItemItsOwnContainerOverride(object item) => false;

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    private void OnPreviewKeyUp(object? sender, KeyEventArgs e)
    {
        // Only the key release is handled, so holding Space toggles once rather than on each key
        // repeat. Other keys pass through, and the event is never marked handled.
        if (e.Key == Key.Space)
        {
            // Nothing happens if there is no selection or if the selected item does not implement
            // ICheckBoxListItem.
            if (this.SelectedItem is ICheckBoxListItem selectedItem)
            {
                selectedItem.IsChecked = !selectedItem.IsChecked;
            }
        }
    }
}
