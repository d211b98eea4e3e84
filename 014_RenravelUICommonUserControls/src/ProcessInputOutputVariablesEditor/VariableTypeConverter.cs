/*
 * Turns a variable's direction into the label shown to the user, for one-way WPF bindings. Each of
 * the three known directions maps to a fixed label, and anything else throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MiriRa;

namespace Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor
{
    public class VariableTypeConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The value is unboxed straight to the enum, so a null or a value of another type
            // fails here, before the switch is reached.
            switch ((MiriRa.VariableDefinition.VariableType)value)
            {
                case MiriRa.VariableDefinition.VariableType.Input:
                    return "Receive";
                case MiriRa.VariableDefinition.VariableType.Output:
                    return "Return";
                case MiriRa.VariableDefinition.VariableType.InputOutput:
                    return "Receive / Return";
                default:
                    // Any value outside the three listed members ends up here, for example an
                    // integer cast to the enum type.
                    throw new ArgumentOutOfRangeException("Unsupported variable type, " + value);
            }
        }

        /// <summary>
        /// The label is not turned back into an enum; whatever the target sends is handed back as
        /// it is.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
