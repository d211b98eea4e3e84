using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Process;
using Renravel.Common.Attribute;
using Renravel.Common;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiriRa.Refactoring
{
  /// <summary>
  /// ExpressionVisitor implementation that visits a single IExpression for finding a local ProcessParameterProperty.
  /// </summary>
  public class ParameterLocalUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
  {
    /// <summary>
    /// Our set of found usages.
    /// </summary>
    private readonly OrderedHashSet<ExpressionParameterUsage> foundLocalUsages = new OrderedHashSet<ExpressionParameterUsage>();

    /// <summary>
    /// The Expression that we are visiting.
    /// </summary>
    private readonly IExpression containingExpression;

    /// <summary>
    /// The current ProcessDefinition context.
    /// </summary>
    private readonly IProcessDefinition currentProcessDefinition;

    /// <summary>
    /// The ParameterUsageSearchCriterion for finding a ParameterUsage.
    /// </summary>
    private readonly ParameterUsageSearchCriterion usageSearchCriterion;

    /// <summary>
    /// The IUsageLocation where the Expression is being used.
    /// </summary>
    private readonly IUsageLocation usageLocation;

    /// <summary>
    /// List of found usages.
    /// </summary>
    public ReadOnlyCollection<IFoundUsage> FoundUsages => this.foundLocalUsages.Cast<IFoundUsage>().ToReadOnlyCollection();

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="containingExpression">The current Expression that we are visiting in the tree.</param>
    /// <param name="currentProcessDefinition">The current ProcessDefinition context.</param>
    /// <param name="usageSearchCriterion">The search criterion that is being used to find a usage.</param>
    /// <param name="usageLocation">The location of a usage.</param>
    public ParameterLocalUsageExpressionVisitor([NotNull] IExpression containingExpression, 
        [NotNull] IProcessDefinition currentProcessDefinition, [NotNull] ParameterUsageSearchCriterion usageSearchCriterion,
        [NotNull] IUsageLocation usageLocation)
    {
      // All four arguments are required; a null throws before any field is set.
      Guard.NullArgument(containingExpression, nameof(containingExpression));
      Guard.NullArgument(currentProcessDefinition, nameof(currentProcessDefinition));
      Guard.NullArgument(usageSearchCriterion, nameof(usageSearchCriterion));
      Guard.NullArgument(usageLocation, nameof(usageLocation));
      Guard.State(!currentProcessDefinition.Equals(usageSearchCriterion.ProcessToFind)
          && !currentProcessDefinition.DerivesFrom(usageSearchCriterion.ProcessToFind), 
        "The current process must derive from the target process");

      // These fields are captured once and are the same for every identifier visited, so one
      // visitor instance serves exactly one containing expression and one location.
      this.containingExpression = containingExpression;
      this.currentProcessDefinition = currentProcessDefinition;
      this.usageSearchCriterion = usageSearchCriterion;
      this.usageLocation = usageLocation;
    }

    /// <summary>
    /// IExpressions are the hierarchy of expression trees that reference ProcessParameterProperties, so simply add ones that match the usageSearchCriterion.
    /// </summary>
    /// <param name="expression">The visited expression.</param>
    public override void Visit(IIdentifierExpression expression)
    {
      try
      {
        // Identifiers with a null data type or empty text are skipped. Only a root identifier (no
        // parent expression) is checked, because every identifier node in a tree reaches this
        // method and checking nested ones too would record the same reference more than once.
        if (  expression != null 
          && expression.DataType != null
          && expression.StringValue.IsNotEmpty()
          && expression.ParentExpression == null // Each identifier node in an expression tree will call this method, so to prevent duplicates only add the top expression.
          && usageSearchCriterion.IsMatch(this.currentProcessDefinition, expression.StringValue, // memberName
              expression.DataType, this.usageLocation.LocationType,
              out UsageType usageType))
        {
          // Add a new found expression.
          // Pass the original expression that we are visiting, even though it might not match memberName.
          foundLocalUsages.Add(
            new ExpressionParameterUsage(
              containingExpression,
              expression,
              this.usageLocation,
              usageType));
        }
      }
      catch (Exception e)
      {
        // The failure is logged with the expression for context, and the bare throw keeps the
        // original stack trace for the caller.
        ExceptionLogger.LogException(e, "visiting the expression [{0}]",
          expression);
        throw;
      }
    }
  }
}
