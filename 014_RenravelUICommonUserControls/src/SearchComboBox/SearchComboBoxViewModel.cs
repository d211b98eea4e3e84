/*
 * Runs a text search over the current project's definitions and exposes the matches to a search
 * combo box. PerformSearch chooses which definition services to query from the requested result
 * type. It maps each hit into a QuickSearchResult carrying the hit, a display name, its namespace
 * and its model type. It then sorts and trims the combined list into SearchResults and preselects
 * the first entry. HasResults and SelectedItem are read from that state, so they reflect the most
 * recent search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure.Composition;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.QueryService;
using MiriRa.View;
using MiriRa.WebService;
using JetBrains.Annotations;

namespace Renravel.UI.Common.UserControls.SearchComboBox
{
  public class SearchComboBoxViewModel : UserControlViewModelBase, ISearchComboBoxViewModel
  {
    #region Properties

    /// <summary>
    /// False both when SearchResults is null (before any search, or after an empty search text) and
    /// when the last search matched nothing.
    /// </summary>
    public bool HasResults
    {
      get { return SearchResults != null && SearchResults.Any(); }
    }

    /// <summary>
    /// Null until the first search and after a search with empty text; otherwise a materialized
    /// list of at most 30 items.
    /// </summary>
    [field: CanBeNull]
    public IEnumerable<QuickSearchResult> SearchResults { get; set; }

    [field: CanBeNull]
    public QuickSearchResult SelectedItem { get; set; }

    #endregion Properties

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PerformSearch([NotNull] string text, QuickSearchResultType quickSearchResultType)
    {
      // Empty text clears the results without querying any service; SelectedItem is left at
      // whatever the previous search selected.
      if (text.IsNullOrEmpty())
      {
        SearchResults = null;
        return;
      }

      var allResults = new List<QuickSearchResult>();

      // A result type other than the three handled cases adds nothing, so SearchResults becomes an
      // empty list and SelectedItem becomes null.
      switch (quickSearchResultType)
      {
        case QuickSearchResultType.Entity:
          // Each service is queried with the same text and the current project context. Convert
          // wraps every hit with the hit kept as Result; the QuickSearchResultType property is not
          // set on these results.
          allResults.AddRange(EntityDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = x.Name,
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          break;
        case QuickSearchResultType.ViewElement:
          allResults.AddRange(ViewElementDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = x.Name,
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          break;
        // All merges hits from every definition service below into one list before sorting, so the
        // 30-item cap applies to the combined total, not per service.
        case QuickSearchResultType.All:
          allResults.AddRange(EntityDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = x.Name,
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          // Process-like hits append their owning reference's display name, e.g. a process
          // "GetOrder" under a reference shown as "CustomerService" becomes "GetOrder -
          // CustomerService", which also sets where it sorts.
          allResults.AddRange(SoapServiceProcessDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = $"{x.Name} - {x.ServiceReference.DisplayName}",
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          allResults.AddRange(ViewElementPackDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = x.DisplayName,
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          allResults.AddRange(DataTransferDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = $"{x.Name} - {x.Originator.DisplayName}",
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          allResults.AddRange(QueryServiceDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = x.Name,
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          // A process owned by a view shows the view's DisplayName; any other owner contributes
          // its Name.
          allResults.AddRange(ProcessDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = $"{x.Name} - {(x.Owner is IViewDefinition viewDefinition ? viewDefinition.DisplayName : x.Owner.Name)}",
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));

          allResults.AddRange(ExternalReferenceDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = x.Name,
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          allResults.AddRange(ExternalProcessDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = $"{x.Name} - {x.ExternalReference.DisplayName}",
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          allResults.AddRange(RestServiceReferenceDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = x.Name,
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          allResults.AddRange(SoapServiceReferenceDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = x.Name,
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          allResults.AddRange(GrpcServiceReferenceDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = x.Name,
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          allResults.AddRange(RestServiceProcessDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = $"{x.Name} - {x.ServiceReference.DisplayName}",
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));
          allResults.AddRange(GrpcServiceProcessDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
          {
            Result = x,
            DisplayName = $"{x.Name} - {x.ServiceReference.DisplayName}",
            Namespace = x.Namespace,
            ModelType = x.ModelType
          }));

          // A Renravel project searches view elements and any other project searches views, so
          // exactly one of the two appears in the All results.
          if (ProjectDefinition.Current.ProjectType == ProjectType.Renravel)
            allResults.AddRange(ViewElementDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
            {
              Result = x,
              DisplayName = x.Name,
              Namespace = x.Namespace,
              ModelType = x.ModelType
            }));
          else
            allResults.AddRange(ViewDefinitionService.Current.FindByPartialText(text, ProjectDefinition.Current.Context).Convert(x => new QuickSearchResult
            {
              Result = x,
              DisplayName = x.DisplayName,
              Namespace = x.Namespace,
              ModelType = x.ModelType
            }));
          break;
      }

      // Assigned first because the next line reads SearchResults back to sort it.
      SearchResults = allResults;
      // Sorts by display name, uses length as the secondary key, and keeps the first 30. With 45
      // matches, the 30 that sort first stay. ToList fixes the result so that HasResults and later
      // reads do not re-run the sort.
      SearchResults = SearchResults.OrderBy(x => x.DisplayName).ThenBy(x => x.DisplayName.Length).Take(30).ToList();
      // Preselects the first sorted hit, or null when the list is empty.
      SelectedItem = SearchResults.FirstOrDefault();
    }
    
    #endregion Methods
  }
}
