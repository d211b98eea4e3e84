/*
 * Holds one quick-search hit: the found definition, the text shown for it, its namespace, model
 * type and result category. Equality looks at display name and namespace only.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.TypeDefinition;

namespace Renravel.UI.Common.UserControls.SearchComboBox
{
  public class QuickSearchResult : IEquatable<QuickSearchResult>, INotifyPropertyChanged
  {
    #region Properties

    public string DisplayName { get; set; }

    public IIdentifierProvider Result { get; set; }

    public QuickSearchResultType QuickSearchResultType { get; set; }

    public NamespaceInfo Namespace { get; set; }

    public ModelType ModelType { get; set; }

    #endregion Properties

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Equals(QuickSearchResult other)
    {
      // Two hits with the same display name and namespace count as equal even when their Result,
      // result type or model type differ; other and Namespace must be non-null here.
      return DisplayName == other.DisplayName && Namespace.Equals(other.Namespace);
    }

    #endregion Methods

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion Events
  }
}
