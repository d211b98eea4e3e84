using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls.ViewColorChooser
{
    /// <summary>
    /// The class representing the view color gradient data.
    /// </summary>
    /// <seealso cref="INotifyPropertyChanged" />
    public class ViewColorGradientData :
        INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the color as hex text string.
        /// </summary>
        private string colorText;

        /// <summary>
        /// Backing field for the color gradient stop color.
        /// </summary>
        private Color gradientColor;

        /// <summary>
        /// Backing field for the color gradient stop.
        /// </summary>
        private string gradientStop;

        /// <summary>
        /// Backing field for the is selected.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances", Justification = "Interface requirement")]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the gradient stop.
        /// </summary>
        public string Stop
        {
            get => gradientStop;

            set
            {
                // Ordinal comparison treats case as significant, so values differing only in case
                // still raise a change.
                if (string.Equals(gradientStop, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                gradientStop = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Stop)));
            }
        }

        /// <summary>
        /// Gets the color as text string.
        /// </summary>
        public string ColorText
        {
            get => colorText;

            set
            {
                // Ordinal comparison: "#FFAABB" and "#ffaabb" count as different, so changing only
                // the case still raises a change.
                if (string.Equals(colorText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                colorText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ColorText)));
            }
        }

        /// <summary>
        /// Gets the color as a solid color.
        /// </summary>
        public Color Color
        {
            get => gradientColor;

            set
            {
                // Color equality includes the alpha channel, so a change in opacity alone raises a
                // change.
                if (Color.Equals(gradientColor, value))
                {
                    return;
                }

                gradientColor = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Color)));
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether this gradient is selected.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;

            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewColorGradientData"/> class.
        /// </summary>
        /// <param name="stop">The start stop of the gradient.</param>
        /// <param name="color">The color of the gradient.</param>
        /// <param name="colorText">The color as a string.</param>
        public ViewColorGradientData(string stop, Color color, string colorText)
        {
            // Assignment goes through the setters, but no handler can be attached yet during
            // construction, so no events are seen.
            Stop = stop;
            Color = color;
            ColorText = colorText;
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="eventArgs">The property changed event arguments.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // PropertyChanged is copied before invocation, so a handler removed concurrently
            // cannot cause a null call.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
