/*
 * A title-bar button whose icon geometry follows its ButtonKind. The static constructor registers
 * the ButtonKind, PathStyle and PathGeometry dependency properties. It also points DefaultStyleKey
 * at this type, so WPF looks up the implicit style keyed by WindowButton. Changing ButtonKind runs
 * a callback that writes PathGeometry parsed from fixed path markup; Custom leaves whatever
 * geometry was set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a control for a <see cref="System.Windows.Window"/> title bar, replaces part of the 
    /// native window frame thats drawn when <see cref="System.Windows.WindowStyle.None"/> is used.
    /// </summary>
    public class WindowButton : Button
    {

        public static readonly DependencyProperty ButtonKindProperty;

        static WindowButton()
        {
            // Only ButtonKind has a change callback; PathStyle and PathGeometry are plain
            // properties with no metadata.
            ButtonKindProperty =
                DependencyProperty.Register(nameof(ButtonKind), typeof(WindowButtonKind), typeof(WindowButton), new FrameworkPropertyMetadata(OnButtonKindPropertyChanged));

            PathStyleProperty = DependencyProperty.Register(nameof(PathStyle), typeof(Style), typeof(WindowButton));

            PathGeometryProperty = DependencyProperty.Register(nameof(PathGeometry), typeof(Geometry), typeof(WindowButton));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowButton),
                new FrameworkPropertyMetadata(typeof(WindowButton)));
        }

        public WindowButtonKind ButtonKind
        {
            get => (WindowButtonKind)GetValue(ButtonKindProperty);
            set => SetValue(ButtonKindProperty, value);
        }

        /// <summary>
        /// Replaces PathGeometry on each kind change other than Custom, overwriting any geometry set earlier.
        /// </summary>
        private static void OnButtonKindPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var control = (WindowButton)target;
            // WPF invokes this callback only when the effective value actually changes, so setting
            // the same kind twice does not rewrite PathGeometry.
            switch ((WindowButtonKind)e.NewValue)
            {
                case WindowButtonKind.Close:
                    // Geometry.Parse turns the path-markup string into a new geometry each time
                    // the kind changes to this value.
                    control.PathGeometry = Geometry.Parse("F1M8.583,8L13,12.424 12.424,13 8,8.583 3.576,13 3,12.424 7.417,8 3,3.576 3.576,3 8,7.417 12.424,3 13,3.576z");
                    break;

                case WindowButtonKind.Help:
                    throw new NotImplementedException("Help button is not yet implemented.");

                case WindowButtonKind.Minimize:
                    control.PathGeometry = Geometry.Parse("F1M3,8L13,8 13,7 3,7z");
                    break;

                case WindowButtonKind.Maximize:
                    control.PathGeometry = Geometry.Parse("F1M12,12L4,12 4,4 12,4z M3,13L13,13 13,3 3,3z");
                    break;

                // Custom keeps the current PathGeometry so a template or caller can supply its own
                // shape.
                case WindowButtonKind.Custom:
                    break;

                default:
                    // Any kind without a case above throws here, inside the property system's
                    // change callback.
                    throw new ArgumentException($"Unsupported value for {nameof(ButtonKind)} property: {e.NewValue}");
            }
        }

        #region Path Style Styling

        public static readonly DependencyProperty PathStyleProperty;

        public Style PathStyle
        {
            get => (Style)GetValue(PathStyleProperty);
            set => SetValue(PathStyleProperty, value);
        }

        #endregion

        #region Path Geometry styling

        public static readonly DependencyProperty PathGeometryProperty;

        public Geometry PathGeometry
        {
            get => (Geometry)GetValue(PathGeometryProperty);
            set => SetValue(PathGeometryProperty, value);
        }

        #endregion
    }
}
