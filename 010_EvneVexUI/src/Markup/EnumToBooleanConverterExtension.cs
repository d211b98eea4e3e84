using EvneVex.UI.Converters;
using System;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="EnumToBooleanConverter"/>.
  /// </summary>
  public class EnumToBooleanConverterExtension : ConverterMarkupExtension<EnumToBooleanConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EnumToBooleanConverterExtension"/> class.
    /// </summary>
    public EnumToBooleanConverterExtension(Enum enm)
      : base(enm)
    {
    }

    /// <summary>
    /// The enum to match.
    /// </summary>
    public Enum Enum
    {
      get
      {
        // Parameter holds what the constructor received, so this reads back the enum value given
        // in markup, or null if none was given.
        return (Enum)Parameter;
      }
      set
      {
        Parameter = value;
      }
    }
  }
}
