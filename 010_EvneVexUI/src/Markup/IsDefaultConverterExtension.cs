using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="IsDefaultConverter"/>.
  /// </summary>
  public class IsDefaultConverterExtension : ConverterMarkupExtension<IsDefaultConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="IsDefaultConverterExtension"/> class.
    /// </summary>
    public IsDefaultConverterExtension() : base(null)
    {
    }
  }
}
