using System;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.Common.UserControls.ViewColorChooser
{
    /// <summary>
    /// The class representing the <see cref="IViewColorChooserDialogView"/> navigation parameters.
    /// </summary>
    /// <seealso cref="RenravelNavigationParameters" />
    public class ViewColorChooserNavigationParameters
        : RenravelNavigationParameters
    {
        /// <summary>
        /// Gets the selected color.
        /// </summary>
        public string SelectedColor { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewColorChooserNavigationParameters"/> class.
        /// </summary>
        /// <param name="selectedColor">The selected color.</param>
        public ViewColorChooserNavigationParameters(string selectedColor)
        {
            SelectedColor = selectedColor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewColorChooserNavigationParameters"/> class.
        /// </summary>
        /// <param name="navigationUriQueryParameters">The navigation URI query parameters.</param>
        public ViewColorChooserNavigationParameters(NavigationParameters navigationUriQueryParameters)
            : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));
            // Values are looked up under the key "SelectedColor". A missing or empty value leaves
            // SelectedColor null, which the dialog treats as no color given.
            var color = navigationUriQueryParameters.GetValue<string>(nameof(SelectedColor));
            if (color.IsNotEmpty())
            {
                SelectedColor = color;
            }
        }
    }
}
