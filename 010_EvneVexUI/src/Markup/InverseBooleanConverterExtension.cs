using System.Windows;
using EvneVex.UI.Converters;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="InverseBooleanConverter"/>.
  /// </summary>
  public class InverseBooleanConverterExtension : ConverterMarkupExtension<InverseBooleanConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="InverseBooleanConverterExtension"/> class.
    /// </summary>
    public InverseBooleanConverterExtension() : base(null)
    {
    }
  }
}
