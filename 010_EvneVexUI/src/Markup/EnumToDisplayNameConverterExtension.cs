using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="EnumToDisplayNameConverter"/>.
  /// </summary>
  public class EnumToDisplayNameConverterExtension : ConverterMarkupExtension<EnumToDisplayNameConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EnumToDisplayNameConverterExtension"/> class.
    /// </summary>
    public EnumToDisplayNameConverterExtension()
      : base(null)
    {
    }
  }
}
