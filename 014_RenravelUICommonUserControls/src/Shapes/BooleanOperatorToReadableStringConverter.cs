/*
 * Turns a BooleanOperatorType into lower-case display text for one-way bindings; converting back
 * is not supported.
 */
namespace Renravel.UI.Common.UserControls.Shapes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using MiriRa.Expression;

    public class BooleanOperatorToReadableStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string stringValue = null;

            // Null, or a value that is not a defined member of the enum, gives null instead of
            // text.
            if (value != null && Enum.IsDefined(typeof(BooleanOperatorType), value))
            {
                var operatorType = (BooleanOperatorType)value;

                switch (operatorType)
                {
                    // The two type-check operators get fixed phrases instead of the generic rule
                    // used for the rest.
                    case BooleanOperatorType.IsInstanceOfType:
                        stringValue = "is a";
                        break;
                    case BooleanOperatorType.IsNotInstanceOfType:
                        stringValue = "is not a";
                        break;
                    default:
                        // Every other member's name goes through the SplitCamelCase extension and
                        // then ToLower, so the shown text follows the enum member's name.
                        stringValue = System.Convert.ToString(operatorType).SplitCamelCase().ToLower();
                        break;
                }
            }

            return stringValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
