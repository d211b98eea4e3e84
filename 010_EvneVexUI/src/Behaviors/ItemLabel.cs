/*
 * Declares four attached properties that only hold values for bindings and styles to read: a
 * grayed-out flag on any Control, an item Style on an ItemsControl, and TextBlock and TextBox
 * styles on any FrameworkElement. None registers metadata or a change callback, so setting one
 * runs nothing in this class.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
    public static class ItemLabel
    {
        public static readonly DependencyProperty IsGrayedOutProperty =
            DependencyProperty.RegisterAttached(
                "IsGrayedOut",
                typeof(bool),
                typeof(ItemLabel));

        /// <summary>
        /// Returns false when never set, because a bool attached property registered without
        /// metadata defaults to false, so the unboxing cast cannot fail.
        /// </summary>
        public static bool GetIsGrayedOut(Control control)
        {
            return (bool)control.GetValue(IsGrayedOutProperty);
        }

        public static void SetIsGrayedOut(Control control, bool value)
        {
            control.SetValue(IsGrayedOutProperty, value);
        }

        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.RegisterAttached(
                "Style",
                typeof(Style),
                typeof(ItemLabel));

        /// <summary>
        /// Returns null until set; unlike the TextBlock and TextBox styles, this style can only be
        /// attached to an ItemsControl.
        /// </summary>
        public static Style GetStyle(ItemsControl control)
        {
            return (Style)control.GetValue(StyleProperty);
        }

        public static void SetStyle(ItemsControl control, Style value)
        {
            control.SetValue(StyleProperty, value);
        }

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.RegisterAttached(
                "TextBlockStyle",
                typeof(Style),
                typeof(ItemLabel));

        /// <summary>
        /// Takes any FrameworkElement, so the style can sit on an element that is not an
        /// ItemsControl; null until set.
        /// </summary>
        public static Style GetTextBlockStyle(FrameworkElement target)
        {
            return (Style)target.GetValue(TextBlockStyleProperty);
        }

        public static void SetTextBlockStyle(FrameworkElement target, Style value)
        {
            target.SetValue(TextBlockStyleProperty, value);
        }

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.RegisterAttached(
                "TextBoxStyle",
                typeof(Style),
                typeof(ItemLabel));

        public static Style GetTextBoxStyle(FrameworkElement target)
        {
            return (Style)target.GetValue(TextBoxStyleProperty);
        }

        public static void SetTextBoxStyle(FrameworkElement target, Style value)
        {
            target.SetValue(TextBoxStyleProperty, value);
        }
    }
}
