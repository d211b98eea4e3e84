using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Renravel.Common.Utility
{
    /// <summary>
    /// Reads and writes colour text in the forms the colour chooser takes: "#RRGGBB" / "#AARRGGBB", "rgb(r, g, b)" /
    /// "rgba(r, g, b, a)" and colour names.
    /// </summary>
    public static class ColorUtil
    {
        public static Color DefaultColor => Colors.White;

        /// <summary>Parses colour text; text that is no colour gives <see cref="DefaultColor"/> and <see cref="ColorType.Unknown"/>.</summary>
        public static Color ConvertFromString(string text, out ColorType colorType)
        {
            text = (text ?? string.Empty).Trim();
            var rgb = Regex.Match(text, @"^rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*(?:,\s*([\d.]+)\s*)?\)$", RegexOptions.IgnoreCase);
            if (rgb.Success)
            {
                colorType = ColorType.RgbModel;
                byte alpha = 255;
                if (rgb.Groups[4].Success)
                {
                    colorType |= ColorType.AlphaChannel;
                    alpha = (byte)Math.Round(double.Parse(rgb.Groups[4].Value, CultureInfo.InvariantCulture) * 255);
                }
                return Color.FromArgb(alpha, byte.Parse(rgb.Groups[1].Value), byte.Parse(rgb.Groups[2].Value), byte.Parse(rgb.Groups[3].Value));
            }
            if (Regex.IsMatch(text, "^#([0-9a-fA-F]{6}|[0-9a-fA-F]{8})$"))
            {
                colorType = text.Length == 9 ? ColorType.Hexadecimal | ColorType.AlphaChannel : ColorType.Hexadecimal;
                return (Color)ColorConverter.ConvertFromString(text);
            }
            var named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named != null)
            {
                colorType = ColorType.NamedColor;
                return (Color)named.GetValue(null);
            }
            colorType = ColorType.Unknown;
            return DefaultColor;
        }

        /// <summary>Writes a colour in the given form; a colour with no name, or an unknown form, is written in hexadecimal.</summary>
        public static string ConvertToString(Color color, ColorType colorType)
        {
            bool alpha = colorType.HasFlag(ColorType.AlphaChannel) || color.A != 255;
            if (colorType.HasFlag(ColorType.RgbModel))
            {
                return alpha
                    ? string.Format(CultureInfo.InvariantCulture, "rgba({0}, {1}, {2}, {3:0.##})", color.R, color.G, color.B, color.A / 255d)
                    : string.Format(CultureInfo.InvariantCulture, "rgb({0}, {1}, {2})", color.R, color.G, color.B);
            }
            if (colorType.HasFlag(ColorType.NamedColor))
            {
                var named = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(property => (Color)property.GetValue(null) == color);
                if (named != null) return named.Name;
            }
            return alpha
                ? string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B)
                : string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
