/*
 * Base for typed one-value converters. WPF calls the explicit IValueConverter methods, which check
 * the incoming value and target types, resolve the parameter, then cast and hand off to the typed
 * Convert or ConvertBack that subclasses override. A direction that a subclass leaves alone throws
 * NotSupportedException. The parameter comes from MarkupExtensionParameter when that is set,
 * otherwise from the binding's ConverterParameter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    /// <summary>
    /// Parent of general value converter types to define common code.
    /// </summary>
    public abstract class ValueConverter<TSource, TTarget> : IMarkupExtensionHostableValueConverter, IValueConverter
    {
        /// <summary>
        /// When non-null, this replaces ConverterParameter, and a binding that also supplies a
        /// parameter is rejected.
        /// </summary>
        public object MarkupExtensionParameter { get; set; }

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A detached item container reports DisconnectedSource; returning UnsetValue avoids
            // failing the type check below.
            if (value == BindingOperations.DisconnectedSource)
            {
                return DependencyProperty.UnsetValue;
            }

            // Null passes only for reference source types; for example, null passed to a bool
            // converter, or even to a bool? one, throws.
            if (!(value is TSource) && (value != null || typeof(TSource).IsValueType))
            {
                throw new ArgumentException("Value is not of the expected source type: " + typeof(TSource).FullName + ".");
            }

            // The target must accept TTarget: a Visibility converter may feed an object or
            // Visibility property but not a bool one.
            if (!targetType.IsAssignableFrom(typeof(TTarget)))
            {
                throw new InvalidOperationException("Target type is not assignable from expected conversion target type '" + typeof(TTarget).FullName + "'.");
            }

            parameter = GetParameterAndValidate(parameter);

            return Convert((TSource)value, parameter, culture);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The reverse path checks only the value's type, not the target type.
            if (!(value is TTarget) && (value != null || typeof(TTarget).IsValueType))
            {
                throw new ArgumentException("Value is not of the expected target type: " + typeof(TTarget).FullName + ".");
            }

            parameter = GetParameterAndValidate(parameter);

            return ConvertBack((TTarget)value, parameter, culture);
        }

        public virtual TTarget Convert(TSource value, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertNotSupported(value, parameter, culture);
        }

        public virtual TSource ConvertBack(TTarget value, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertBackNotSupported(value, parameter, culture);
        }

        public virtual TTarget ConvertNotSupported(TSource value, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Converter function not defined.");
        }

        public virtual TSource ConvertBackNotSupported(TTarget value, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Converter function not defined.");
        }

        private object GetParameterAndValidate(object parameter)
        {
            if (this.MarkupExtensionParameter != null && parameter != null)
            {
                throw new ArgumentException("Converter markup extension '" + this.MarkupExtensionParameter.GetType().Name + "' was passed an unexpected parameter of type '" + parameter.GetType().Name + "'. Are you setting the ConverterParameter on a Binding?  Converter markup extensions only accept parameters in the markup extension itself.");
            }

            return this.MarkupExtensionParameter ?? parameter;
        }
    }
}
