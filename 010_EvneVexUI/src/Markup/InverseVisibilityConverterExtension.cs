using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="InverseVisibilityConverter"/>.
  /// </summary>
  public class InverseVisibilityConverterExtension : ConverterMarkupExtension<InverseVisibilityConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="InverseVisibilityConverterExtension"/> class.
    /// </summary>
    public InverseVisibilityConverterExtension()
      : base(null)
    {
    }
  }
}
