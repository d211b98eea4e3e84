using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="BrushToColorConverter"/>.
  /// </summary>
  public class BrushToColorConverterExtension : ConverterMarkupExtension<BrushToColorConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BrushToColorConverterExtension"/> class.
    /// </summary>
    public BrushToColorConverterExtension()
      : base(null)
    {
    }
  }
}
