/*
 * Holds a boolean flag on a ListBox as an attached property with no change callback. It starts
 * false, and setting it runs no code in this class, leaving its effect to whatever styles or
 * templates read it.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
    public static class ListBoxUtilities
    {
        public static readonly DependencyProperty ShowActiveItemStyleWhenSelectedProperty =
            DependencyProperty.RegisterAttached(
                "ShowActiveItemStyleWhenSelected",
                typeof(bool),
                typeof(ListBoxUtilities));

        public static bool GetShowActiveItemStyleWhenSelected(ListBox listBox)
        {
            return (bool)listBox.GetValue(ShowActiveItemStyleWhenSelectedProperty);
        }

        public static void SetShowActiveItemStyleWhenSelected(ListBox listBox, bool value)
        {
            listBox.SetValue(ShowActiveItemStyleWhenSelectedProperty, value);
        }
    }
}
