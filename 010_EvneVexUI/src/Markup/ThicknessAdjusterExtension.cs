using System.Windows;
using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="ThicknessAdjusterConverter"/>.
  /// </summary>
  public class ThicknessAdjusterExtension : ConverterMarkupExtension<ThicknessAdjusterConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ThicknessAdjusterExtension"/> class.
    /// </summary>
    public ThicknessAdjusterExtension(Thickness adjustment) : base(adjustment)
    {
    }
  }
}
