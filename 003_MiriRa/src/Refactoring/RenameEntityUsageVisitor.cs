/*
 * Renames the references that a usage search found, and is passed as the visitor to each usage's
 * Accept. Member usages are renamed only when all of these hold: the identifier is a child, its
 * parent expression's type resolves to an entity definition that matches the search criterion, and
 * its text equals OldName. Enum usages are renamed with no further checks, and assignment-item
 * usages pass the visitor on to their nested name and value usages. Each rename registers the
 * usage's model definition with the refactoring session so it is updated. Failures are logged with
 * the new name and rethrown.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
	public class RenameEntityUsageVisitor : IEntityUsageVisitor
	{
		public string NewName { get; private set; }
		public string OldName { get; private set; }
		public EntityUsageSearchCriterion SearchCriterion { get; private set; }
		public ModelDefinitionRefactoringSession RefactoringSession { get; private set; }

		public RenameEntityUsageVisitor
		(
			[NotNull] string newName,
			[NotNull] string oldName,
			[NotNull] EntityUsageSearchCriterion searchCriterion,
			[NotNull] ModelDefinitionRefactoringSession refactoringSession
		)
		{
			NewName = newName;
			OldName = oldName;
			SearchCriterion = searchCriterion;
			RefactoringSession = refactoringSession;
		}

		public void Visit(EntityUsage entityUsage)
		{
		}

		public void Visit(ExpressionEntityUsage expressionEntityUsage)
		{
		}

		/// <summary>
		/// Example: with OldName "Adress" and NewName "Address", an identifier "Adress" under a
		/// parent whose type resolves to a matching entity becomes "Address". A top-level
		/// identifier, or one under a type that is not an entity, stays as it is.
		/// </summary>
		public void Visit(ExpressionMemberUsage expressionMemberUsage)
		{
			try
			{
				var identifierExpression = expressionMemberUsage.MemberExpression;
				if (identifierExpression != null &&
					identifierExpression.IsChild &&
					identifierExpression.ParentExpression != null &&
					identifierExpression.ParentExpression.DataType != null &&
					identifierExpression.ParentExpression.DataType.InnerTypeDefinition.ModelDefinition is IEntityDefinition definition &&
					SearchCriterion.IsChildEntityMatch(definition) && identifierExpression.StringValue == OldName)
				{
					identifierExpression.StringValue = NewName;
					RefactoringSession.AddUpdateModelTarget(expressionMemberUsage.UsageLocation.ModelDefinition);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionLogger.LogException(ex, "renaming usages to [{0}]", NewName);
				throw;
			}
		}

		public void Visit(ExpressionEnumUsage expressionEnumUsage)
		{
			try
			{
				expressionEnumUsage.EnumExpression.EnumerationName = NewName;
				RefactoringSession.AddUpdateModelTarget(expressionEnumUsage.UsageLocation.ModelDefinition);
			}
			catch (System.Exception ex)
			{
				ExceptionLogger.LogException(ex, "renaming usages to [{0}]", NewName);
				throw;
			}
		}

		public void Visit(VariableAssignmentItemUsage variableAssignmentItemUsage)
		{
			try
			{
				foreach (var usage in variableAssignmentItemUsage.NameUsages)
				{
					usage.Accept(this);
				}

				foreach (var usage in variableAssignmentItemUsage.ValueUsages)
				{
					usage.Accept(this);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionLogger.LogException(ex, "renaming usages to [{0}]", NewName);
				throw;
			}
		}
	}
}
