using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="EnumerableToStringConverter"/>.
  /// </summary>
  public class EnumerableToStringConverterExtension : ConverterMarkupExtension<EnumerableToStringConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EnumerableToStringConverterExtension"/> class.
    /// </summary>
    public EnumerableToStringConverterExtension() : base(null)
    {
    }
  }
}
