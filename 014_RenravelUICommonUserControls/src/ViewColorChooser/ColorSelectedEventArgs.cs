using System;

namespace Renravel.UI.Common.UserControls.ViewColorChooser
{
    /// <summary>
    /// The class representing the color selected event arguments.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class ColorSelectedEventArgs :
        EventArgs
    {
        /// <summary>
        /// Gets the selected color.
        /// </summary>
        public string SelectedColor { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorSelectedEventArgs"/> class.
        /// </summary>
        /// <param name="selectedColor">The name of the selected color.</param>
        public ColorSelectedEventArgs(string selectedColor)
        {
            // For a gradient this holds both stops as "start:stop", otherwise a single color text.
            SelectedColor = selectedColor;
        }
    }
}
