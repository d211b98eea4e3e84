using EvneVex.UI.Converters;
using System;
using System.Windows.Markup;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Base markup extension for value converters.
  /// </summary>
  /// <typeparam name="TConverter">The converter type provided by the extension.</typeparam>
  public abstract class ConverterMarkupExtension<TConverter> : MarkupExtension where TConverter : class, IMarkupExtensionHostableValueConverter, new()
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ConverterMarkupExtension{TConverter}"/> class.
    /// </summary>
    /// <param name="parameter">Any parameter data.</param>
    protected ConverterMarkupExtension(object parameter = null)
    {
      // Kept so derived extensions can expose the parameter as a typed property.
      Parameter = parameter;
      var converter = new TConverter();
      // The converter gets the parameter once, here. ProvideValue hands back this same instance
      // for every use of the extension.
      converter.MarkupExtensionParameter = parameter;
      Converter = converter;
    }
    #endregion

    #region Properties

    private TConverter Converter { get; }

    /// <summary>
    /// Mimics the "parameter" usage that would usually be available through IValueConverter.
    /// </summary>
    protected object Parameter { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the configured converter.
    /// </summary>
    /// <returns>The converter configured with the given parameter.</returns>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this.Converter;
    }
    #endregion
  }
}
