using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use BooleanToVisibilityHiddenConverter; no parameter is passed to it.
  /// </summary>
  public class BooleanToVisibilityHiddenConverterExtension : ConverterMarkupExtension<BooleanToVisibilityHiddenConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BooleanToVisibilityHiddenConverterExtension"/> class.
    /// </summary>
    public BooleanToVisibilityHiddenConverterExtension()
       : base(null)
    {
    }
  }
}
