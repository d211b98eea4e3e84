/*
 * Base for process nodes that look up items by filter and sort criteria; subclasses supply the
 * item type and the result type. Replacing the criteria or sort settings raises change
 * notifications. RetrieveCriteriaValue builds a short suffix that describes the filter for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
  public abstract class LookupNode : NestableNode
  {
    private bool m_IsSortCriteriaDynamic;
    private IEnumerable<BooleanExpression> m_CriteriaCollection;
    private IEnumerable<SortCriteria> m_SortCriteriaCollection;

    public abstract ITypeDefinition LookupMemberProviderTypeDefinition { get; }

    public abstract ITypeDefinition EffectiveDataType { get; }

    public bool IsSortCriteriaDynamic
    {
      get { return m_IsSortCriteriaDynamic; }
      set
      {
        if (m_IsSortCriteriaDynamic == value) return;
        m_IsSortCriteriaDynamic = value;
        OnPropertyChanged(nameof(IsSortCriteriaDynamic));
      }
    }

    public IEnumerable<BooleanExpression> CriteriaCollection
    {
      get { return m_CriteriaCollection; }
      set
      {
        // Equals compares the old and new collections as objects, so a different collection
        // holding the same items still counts as a change.
        if (Equals(CriteriaCollection, value)) return;
        m_CriteriaCollection = value;
        OnPropertyChanged(nameof(CriteriaCollection));
      }
    }

    public IEnumerable<SortCriteria> SortCriteriaCollection
    {
      get { return m_SortCriteriaCollection; }
      set
      {
        if (Equals(SortCriteriaCollection, value)) return;
        m_SortCriteriaCollection = value;
        OnPropertyChanged(nameof(SortCriteriaCollection));
      }
    }

    protected LookupNode(IProcessDiagramContext diagramContext) : base(diagramContext)
    {
    }

    protected LookupNode()
    {
    }

    public string RetrieveCriteriaValue()
    {
      try
      {
        // Example: no criteria gives an empty string, one criterion whose left side's friendly
        // name is Name gives " by Name", and two or more give " using criteria".
        if (!CriteriaCollection.Any()) return string.Empty;
        if (CriteriaCollection.Count() == 1) return string.Format(" by {0}", CriteriaCollection.First().LeftHandSideExpression.RetrieveFriendlyName(false));
        return string.Format(" using criteria");
      }
      catch (Exception e)
      {
        // The node is logged for context, and the same exception is then rethrown unchanged, which
        // keeps its stack trace.
        ExceptionLogger.LogException(e, "processing node [{0}]", this);
        throw;
      }
    }
  }
}
