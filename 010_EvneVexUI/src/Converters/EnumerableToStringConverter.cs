/*
 * Joins the string items of a sequence with a comma and space; other items are skipped, so ["a",
 * 1, "b"] becomes "a, b".
 */
using System.Collections;
using System.Linq;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(IEnumerable), typeof(string))]
    public class EnumerableToStringConverter : ValueConverter<IEnumerable, string>
    {
        public override string Convert(IEnumerable value, object parameter, System.Globalization.CultureInfo culture)
        {
            var strings = value.OfType<string>();
            return string.Join(", ", strings);
        }
    }
}
