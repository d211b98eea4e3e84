using System;
using System.Windows;
using System.Windows.Markup;
using System.Xaml;

namespace EvneVex.UI.Markup
{
  /// <summary>
  /// Markup extension to look up a Aliased resource from Application or a ResourceDictionary.
  /// </summary>
  public class ResourceAliasExtension : MarkupExtension
  {
    /// <summary>
    /// Gets or sets the resource key to look up; can be any Type of data but must be a data type.
    /// </summary>
    public object ResourceKey
    {
      get;
      set;
    }

    /// <summary>
    /// Provides the value for the markup extension.
    /// </summary>
    /// <param name="serviceProvider">Service provider extension can use.</param>
    /// <returns>Given value.</returns>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      var root = serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
      object retVal = null;
      // When this markup sits inside a ResourceDictionary, that dictionary is searched first; its
      // indexer yields null for a missing key.
      if (root?.RootObject is ResourceDictionary resDict)
      {
        retVal = resDict[ResourceKey];
      }

      // A null from the dictionary falls back to application resources, and FindResource throws if
      // the key is found nowhere.
      retVal = retVal ?? Application.Current.FindResource(ResourceKey);
      return retVal;
    }
  }
}
