using System.Windows;
using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="BooleanToVisibilityCollapsedConverter"/>.
  /// </summary>
  public class BooleanToVisibilityCollapsedConverterExtension : ConverterMarkupExtension<BooleanToVisibilityCollapsedConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BooleanToVisibilityCollapsedConverterExtension"/> class.
    /// </summary>
    public BooleanToVisibilityCollapsedConverterExtension() : base(null)
    {
    }
  }
}
