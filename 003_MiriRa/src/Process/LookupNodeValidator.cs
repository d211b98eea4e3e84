using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
	#region Class: LookupNodeValidator

	/// <summary>
	/// Validates a lookup node.
	/// </summary>
	public abstract class LookupNodeValidator<TLookupNode> : NodeValidatorBase where TLookupNode : LookupNode
  {
    #region Methods

    /// <summary>
    /// Gets the placeholder variable.
    /// </summary>
    protected abstract string GetVariablePlaceholder(TLookupNode lookupNode);

    /// <summary>
    /// Gets the variable data type.
    /// </summary>
    protected abstract ITypeDefinition GetVariableType(TLookupNode lookupNode);

    /// <summary>
    /// Validates the lookup source.
    /// </summary>
    /// <returns>Returns true to continue validation, or false to prevent further validation.</returns>
    protected abstract bool ValidateLookupSource(TLookupNode lookupNode, List<ValidationResult> validationResults);

    /// <summary>
    /// Validates the node.
    /// </summary>
    /// <param name="processNode">The node.</param>
    /// <returns>An enumerable list of validation results.</returns>
    public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
    {
      try
      {
        // The cast throws if the node is not a TLookupNode; the catch logs that and rethrows.
        var lookupNode = (TLookupNode)processNode;
        var validationResults = new List<ValidationResult>();

        //Determine if node is valid to continue validation
        if (ValidateLookupSource(lookupNode, validationResults))
        {
          //Create a new variable definitions and temporarily define the global variable
          var placeholderVariable = GetVariablePlaceholder(lookupNode);
          // The diagram's variable set is cloned so the placeholder exists only for this check;
          // defining it on the shared collection would leave it visible to every other node.
          var variableDefinitions = (VariableDefinitionCollection)lookupNode.DiagramContext.VariableDefinitions.Clone();
          variableDefinitions.DefineVariable(placeholderVariable, GetVariableType(lookupNode), VariableType.Local);

          // Validate lookup criteria and sort criteria
          validationResults.AddRange(ValidateLookupCriteria(lookupNode, placeholderVariable, variableDefinitions));
          // Both criteria methods are lazy iterators; AddRange runs them here, inside the try, so
          // parse failures are logged below.
          validationResults.AddRange(ValidateSortCriteria(lookupNode, placeholderVariable, variableDefinitions));
        }

        return validationResults;
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "validating node [{0}]", processNode);
        throw;
      }
    }

    /// <summary>
    /// Validates the lookup criteria.
    /// </summary>
    /// <returns>An enumerable list of validation results.</returns>
    protected IEnumerable<ValidationResult> ValidateLookupCriteria(TLookupNode lookupNode, string placeholderVariable, VariableDefinitionCollection variableDefinitions)
    {
      // A null criteria collection yields no results rather than failing.
      if (lookupNode.CriteriaCollection != null)
      {
        foreach (var criteria in lookupNode.CriteriaCollection)
        {
          var placeholderVariableName = placeholderVariable;
          // The left side is parsed relative to the placeholder, so "Name" is checked as a member
          // of the looked-up item.
          var expression = ExpressionParser.Current.Parse(string.Format("{0}.{1}", placeholderVariableName, criteria.LeftHandSideExpression), variableDefinitions, lookupNode.OperatingContext);
          var booleanExpression = new BooleanExpression(criteria.OperatorType, expression, criteria.RightHandSideExpression, criteria.TypeCheckTypeDefinition, false);
          var parsedBooleanExpression = booleanExpression.ToExpression(variableDefinitions, lookupNode.OperatingContext);

          //Capture referenced variables
          var innerExpressions = ExtractExpressions(parsedBooleanExpression);
          // The placeholder's own identifier is skipped, so only variables outside the lookup item
          // are recorded as read.
          ReadVariables.AddRange(innerExpressions.OfType<IIdentifierExpression>().Where(identifierExpression => identifierExpression.VariableDefinition != null).Where(identifierExpression => identifierExpression.VariableDefinition.MemberName != placeholderVariableName).Select(identifierExpression => identifierExpression.VariableDefinition));

          //If any data type errors exist, then only return the first error
          if (parsedBooleanExpression.DataTypeErrors.Any())
          {
            // The placeholder prefix is stripped so the message shows the property path as the
            // user typed it, e.g. "x.Name" becomes "Name".
            yield return ValidationResult.CreateError(lookupNode.DiagramContext.ProcessDefinition, lookupNode, string.Format("Invalid lookup criteria '{0}': {1}", parsedBooleanExpression, parsedBooleanExpression.DataTypeErrors.FirstOrDefault()).RemoveAll($"{placeholderVariableName}."));
          }

          //Ensure criteria is a boolean
          if (parsedBooleanExpression.DataType.IsNotInstanceOf<BooleanTypeDefinition>())
          {
            // This check runs even when a type error was already yielded, so one condition can
            // produce two errors.
            yield return ValidationResult.CreateError(lookupNode.DiagramContext.ProcessDefinition, lookupNode, string.Format("Invalid lookup criteria '{0}': does not result in a True or False.", parsedBooleanExpression).RemoveAll($"{placeholderVariableName}."));
          }
        }
      }
    }

    /// <summary>
    /// Validates the sort criteria.
    /// </summary>
    /// <returns>An enumerable list of validation results.</returns>
    protected IEnumerable<ValidationResult> ValidateSortCriteria(TLookupNode lookupNode, string placeholderVariable, VariableDefinitionCollection variableDefinitions)
    {
      // A null sort collection yields no results.
      if (lookupNode.SortCriteriaCollection != null)
      {
        foreach (var sortCriteria in lookupNode.SortCriteriaCollection)
        {
          // A missing property name is reported and skipped, since parsing "placeholder." would
          // give a less useful error.
          if (sortCriteria.PropertyName == null)
          {
            yield return CreateError(lookupNode, "No property name specified for sort criteria.");
            continue;
          }

          var expression = ExpressionParser.Current.Parse($"{placeholderVariable}.{sortCriteria.PropertyName}", variableDefinitions, lookupNode.OperatingContext);

          //If any data type errors exist, then only return the first error
          if ((expression.DataType is InvalidTypeDefinition) && expression.DataTypeErrors.Any())
          {
            yield return ValidationResult.CreateError(lookupNode.DiagramContext.ProcessDefinition, lookupNode, $"Invalid sort by property '{sortCriteria.PropertyName}': {expression.DataTypeErrors.FirstOrDefault().RemoveAll($"{placeholderVariable}.")}");
          }
        }
      }
    }

    #endregion
  }

	#endregion
}
