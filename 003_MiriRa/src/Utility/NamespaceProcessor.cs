using System;
using System.Collections.Generic;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using Renravel.Common;

namespace MiriRa.Utility
{
  /// <summary>
  /// Walks a tree of dotted namespace fragments, so "A.B.C" means root "A", child "B", grandchild
  /// "C". Each public call clears and rebuilds the tree from the stored definitions first, so
  /// results reflect the current store.
  /// </summary>
  public class NamespaceProcessor
  {
    private readonly NamespaceFragmentAggregator m_FragmentAggregator = new NamespaceFragmentAggregator();

    public bool IsNamespaceDefined(string partialNamespace, IOperatingContext operatingContext, bool requirePartialMatch = true)
    {
      try
      {
        // Rebuilds with every model type except entities, structures and views, so namespaces used
        // only by those types are neither found nor suggested here.
        initializeWithAllNamespaces(operatingContext);

        // A null or empty input counts as defined, matching the empty prefix of every namespace.
        if (string.IsNullOrEmpty(partialNamespace))
          return true;

        // A trailing dot, as in "A.", leaves an empty last piece; StartsWith("") matches every
        // child, so "A." is defined whenever "A" has children.
        string[] namespaces = partialNamespace.Split('.');

        IEnumerable<NamespaceFragment> fragments = m_FragmentAggregator.RootFragments;

        int idx = 0;
        foreach (string ns in namespaces)
        {
          idx++;

          // If we are at the last fragment, then return whether or not it is in the list of partial matches.
          if (idx == namespaces.Count())
          {
            // With requirePartialMatch a strict prefix also counts, so "Gra" is defined if
            // "Renravel" exists; without it only an exact fragment counts.
            return fragments.Any(match =>
            (requirePartialMatch && match.Fragment.StartsWith(ns)
            && match.Fragment != ns)
            || (match.Fragment == ns));
          }

          // Otherwise, find the next child fragment collection from our initial set of fragments, and iterate over that.
          var subFragment = fragments.FirstOrDefault(match => match.Fragment == ns);

          // If we don't have a subfragment for the given fragment, then we aren't going to have a full match.
          if (subFragment == null)
            return false;

          fragments = subFragment.Children;
        }

        // Reached only when Split yields no pieces, which cannot happen for a non-empty string,
        // since the last piece always returns inside the loop.
        return true;
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "determining whether namespace starting with '{0}' is defined [requirePartialMatch: [{1}]]",
          partialNamespace, requirePartialMatch);
        throw;
      }
    }

    public IEnumerable<string> GetNamespaceSuggestions(string partialNamespace, IOperatingContext operatingContext)
    {
      try
      {
        initializeWithAllNamespaces(operatingContext);

        if (string.IsNullOrEmpty(partialNamespace))
          return m_FragmentAggregator.RootFragments.Select(match => match.Fragment);

        string[] namespaces = partialNamespace.Split('.');

        IEnumerable<NamespaceFragment> fragments = m_FragmentAggregator.RootFragments;
        int idx = 0;
        foreach (string ns in namespaces)
        {
          idx++;

          // If we are at the last fragment, then return all child fragments that start with the fragment.
          if (idx == namespaces.Count())
          {
            // Exact matches are left out so a fully typed fragment is not suggested again; "A.B"
            // suggests "Bx" but not "B".
            return fragments.Where(match => match.Fragment.StartsWith(ns)
              && match.Fragment != ns).Select(match => match.Fragment);
          }

          // Otherwise, find the next child fragment collection from our initial set of fragments, and iterate over that.
          var subFragment = fragments.FirstOrDefault(match => match.Fragment == ns);

          // If we don't have a subfragment for the given fragment, then there is no hope of finding namespaces beyond this point, so return.
          if (subFragment == null)
            return Enumerable.Empty<string>();

          fragments = subFragment.Children;
        }

        return Enumerable.Empty<string>();
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "getting namespaces starting with '{0}'", partialNamespace);
        throw;
      }
    }

    public IEnumerable<NamespaceInfo> GetChildNamespaces(NamespaceInfo parentNamespace, IOperatingContext operatingContext)
    {
      try
      {
        // Data types are left out here while entities, structures and views are included, the
        // reverse of the suggestion and lookup calls.
        initalizeWithNamespaces(includeDataTypes: false, includeEntities: true, includeStructures: true, includeViews: true, operatingContext: operatingContext);

        NamespaceFragment lastMatch = null;
        IEnumerable<NamespaceFragment> fragments = m_FragmentAggregator.RootFragments;
        // An empty Components array skips the loop, leaves lastMatch null and returns nothing
        // rather than the root fragments.
        foreach (var namespaceComponent in parentNamespace.Components)
        {
          var nsString = namespaceComponent;
          lastMatch = fragments.FirstOrDefault(match => match.Fragment == nsString);

          if (lastMatch == null)
          {
            // We didn't find a match at that level, so there are no child namespaces.
            return Enumerable.Empty<NamespaceInfo>();
          }
          fragments = lastMatch.Children;
        }

        return lastMatch != null ? lastMatch.Children.Select(currentFragment => currentFragment.Namespace) : Enumerable.Empty<NamespaceInfo>();
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "getting child namespaces of namespace [{0}]", parentNamespace);
        throw;
      }
    }

    private void initializeWithAllNamespaces(IOperatingContext o)
    {
      initalizeWithNamespaces(includeDataTypes: true, operatingContext: o);
    }

    private void initalizeWithNamespaces(bool includeDataTypes, IOperatingContext operatingContext)
    {
      initalizeWithNamespaces(includeDataTypes, false, false, false, operatingContext);
    }

    private void initalizeWithNamespaces(bool includeDataTypes, bool includeEntities, bool includeStructures, bool includeViews, IOperatingContext operatingContext)
    {
      // The aggregator is shared and cleared on every call, so concurrent calls on one instance
      // would interleave with each other's rebuild.
      m_FragmentAggregator.Clear();

      ModelDefinitionServicesUtil.ForAll(service =>
      {
        bool include = false;

        // Model types not listed here keep include false and never add namespaces.
        switch (service.ModelType)
        {
          case ModelType.Activity:
          case ModelType.UI:
          case ModelType.Workflow:
          case ModelType.Service:
          case ModelType.Report:
          case ModelType.Rule:
          case ModelType.Integration:
            include = true;
            break;
          case ModelType.DataType:
            include = includeDataTypes;
            break;
          case ModelType.Entity:
            include = includeEntities;
            break;
          case ModelType.Structure:
            include = includeStructures;
            break;
          case ModelType.View:
            include = includeViews;
            break;
        }

        if (include)
          service.RetrieveDefinitions(operatingContext)
           .Where(definition => definition.Namespace != null)
           .OrderBy(definition => definition.Namespace.Components.Length)
           .ToList().ForEach(definition => m_FragmentAggregator.Add(definition.Namespace));
      });
    }
  }
}
