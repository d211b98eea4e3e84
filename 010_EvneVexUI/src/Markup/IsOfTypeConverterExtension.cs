using EvneVex.UI.Converters;
using System;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to use <see cref="IsOfTypeConverter"/>.
  /// </summary>
  public class IsOfTypeConverterExtension : ConverterMarkupExtension<IsOfTypeConverter>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="IsOfTypeConverterExtension"/> class.
    /// </summary>
    public IsOfTypeConverterExtension(Type type)
      : base(type)
    {
    }

    /// <summary>
    /// The type to check for.
    /// </summary>
    public Type Type
    {
      get
      {
        // Parameter holds what the constructor received, so this reads back the type given in
        // markup, or null if none was given.
        return (Type)Parameter;
      }
      set
      {
        Parameter = value;
      }
    }
  }
}
