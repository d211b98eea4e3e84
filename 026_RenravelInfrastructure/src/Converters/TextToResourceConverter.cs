/*
 * Looks up an application resource whose key is the value's text between an optional prefix and
 * suffix. Lookup failures are logged together with the offending value and then rethrown.
 * ConvertBack always returns null.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows;
    using System.Globalization;
    using Renravel.Common;

    public class TextToResourceConverter : IValueConverter
    {
        public string ResourceSuffix { get; set; }

        public string ResourcePrefix { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var valueAsString = System.Convert.ToString(value);
                // A null prefix or suffix counts as empty. For example, prefix "Icon", value Save
                // and suffix "Large" give the key "IconSaveLarge".
                var resourceName = string.Format("{0}{1}{2}", ResourcePrefix ?? string.Empty, valueAsString, ResourceSuffix ?? string.Empty);
                // FindResource throws when no resource has this key, and the catch below logs that
                // exception before rethrowing it.
                return Application.Current.FindResource(resourceName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "converting value [{0}] to resource", value);
                throw;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            try
            {
                return null;

            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "converting resource to value");
                throw;
            }
        }
    }
}
