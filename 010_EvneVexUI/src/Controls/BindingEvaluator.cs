/*
 * Evaluates a property path on any object by applying a one-time WPF binding and reading back the
 * resulting value.
 */
using System.Windows;
using System.Windows.Data;

namespace EvneVex.UI.Controls
{
    public static class BindingEvaluator
    {
        public static object GetValue(object source, string propertyPath)
        {
            var binding = new Binding(propertyPath) { Source = source, Mode = BindingMode.OneTime };
            // Each call rebinds the one shared target property, replacing the previous binding
            // before the value is read.
            BindingOperations.SetBinding(_dummy, Dummy.ValueProperty, binding);
            return _dummy.GetValue(Dummy.ValueProperty);
        }

        private static readonly Dummy _dummy = new Dummy();

        private class Dummy : DependencyObject
        {
            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(Dummy));
        }
    }
}
