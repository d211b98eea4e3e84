/*
 * Converts packed 32-bit ARGB numbers to WPF colors and converts colors between RGB bytes and hue,
 * lightness and saturation. Hue is in degrees from 0 to 360, and lightness and saturation run from
 * 0 to 1. HlsToRgb computes each channel with QqhToRgb, at the hue shifted by +120, 0 and -120
 * degrees.
 */
using System;
using System.Windows.Media;

namespace EvneVex.UI
{
    public static class ColorUtilities
    {
        public static Color FromArgb(uint value)
        {
            // Alpha is taken from the top byte, then red, green and blue; for example, 0xFF336699
            // gives A=255, R=0x33, G=0x66, B=0x99.
            return Color.FromArgb((byte)((value >> 24) & 0xff), (byte)((value >> 16) & 0xff), (byte)((value >> 8) & 0xff), (byte)((value) & 0xff));
        }

        public static void RgbToHls(byte r, byte g, byte b, out double h, out double l, out double s)
        {
            double red = r / 255.0;
            double green = g / 255.0;
            double blue = b / 255.0;

            double max = red;
            if (max < green) max = green;
            if (max < blue) max = blue;

            double min = red;
            if (min > green) min = green;
            if (min > blue) min = blue;

            double delta = max - min;

            // Lightness is the midpoint of the largest and smallest channels, so pure red (1,0,0)
            // has lightness 0.5.
            l = (max + min) / 2.0;

            // A near-zero spread means a gray, so hue and saturation are both set to 0 instead of
            // dividing by delta.
            if (Math.Abs(delta) < 0.00001)
            {
                s = 0.0;
                h = 0.0;	// undefined
            }
            else
            {
                // calc saturation
                if (l <= 0.5)
                {
                    s = delta / (max + min);
                }
                else
                {
                    // Above half lightness, the denominator uses the distance from white, which
                    // keeps saturation within 0..1.
                    s = delta / (2.0 - max - min);
                }

                // calc hue
                double rc = (max - red) / delta;
                double gc = (max - green) / delta;
                double bc = (max - blue) / delta;

                // The largest channel picks the hue sector; for example, red=1, green=0.5, blue=0
                // gives gc=0.5 and bc=1, so h=0.5, which becomes 30 degrees.
                if (red == max)
                {
                    h = bc - gc;
                }
                else if (green == max)
                {
                    h = (2.0 + rc - bc);
                }
                else
                {
                    h = (4.0 + gc - rc);
                }

                // convert to degrees
                h = (h * 60.0);

                // The red sector gives negative values for hues on the magenta side, so they are
                // wrapped into 0..360.
                if (h < 0.0)
                {
                    h = h + 360.0;
                }
            }
        }

        public static void HlsToRgb(double h, double l, double s, out byte r, out byte g, out byte b)
        {
            // convert 1.0 scale to 255 scale for RGB values
            double q2 = l <= 0.5 ? l * (1.0 + s) : l + s - l * s;

            // q1 mirrors q2 around l, giving the lowest channel value, while q2 is the highest.
            double q1 = 2.0 * l - q2;
            double red;
            double green;
            double blue;

            if (s == 0.0)
            {
                red = l;
                green = l;
                blue = l;
            }
            else
            {
                red = QqhToRgb(q1, q2, h + 120.0);
                green = QqhToRgb(q1, q2, h);
                blue = QqhToRgb(q1, q2, h - 120.0);
            }

            // The cast truncates, so a channel value of 0.5 becomes 127.
            r = (byte)(red * 255.0);
            g = (byte)(green * 255.0);
            b = (byte)(blue * 255.0);
        }

        /// <summary>
        /// Channel value by hue position: it rises from q1 to q2 over 0..60, holds q2 until 180,
        /// falls back to q1 by 240, then stays at q1. A single wrap is enough for a hue in 0..360
        /// shifted by 120.
        /// </summary>
        private static double QqhToRgb(double q1, double q2, double hue)
        {
            if (hue > 360.0)
            {
                hue -= 360.0;
            }
            else if (hue < 0.0)
            {
                hue += 360.0;
            }

            if (hue < 60.0)
            {
                return q1 + (q2 - q1) * hue / 60.0;
            }

            if (hue < 180.0)
            {
                return q2;
            }
            
            if (hue < 240.0)
            {
                return q1 + (q2 - q1) * (240.0 - hue) / 60.0;
            }

            return q1;
        }
    }
}
