using System.Windows.Data;
using System.Windows.Markup;

namespace EvneVex.UI.Converters
{
    /// <summary>
    /// Interface for an <see cref="IValueConverter"/> that can be hosted by a markup extension.
    /// </summary>
    public interface IMarkupExtensionHostableValueConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the parameter that the hosting markup extension passes to the converter.
        /// </summary>
        object MarkupExtensionParameter { get; set; }
    }
}
