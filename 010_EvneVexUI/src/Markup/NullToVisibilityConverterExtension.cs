using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="NullToVisibilityConverter"/>.
  /// </summary>
  public class NullToVisibilityConverterExtension : ConverterMarkupExtension<NullToVisibilityConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NullToVisibilityConverterExtension"/> class.
    /// </summary>
    public NullToVisibilityConverterExtension() : base(null)
    {
    }
  }
}
