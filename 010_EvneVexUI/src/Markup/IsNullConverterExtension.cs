using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="IsNullConverter"/>.
  /// </summary>
  public class IsNullConverterExtension : ConverterMarkupExtension<IsNullConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="IsNullConverterExtension"/> class.
    /// </summary>
    public IsNullConverterExtension()
      : base(null)
    {
    }
  }
}
