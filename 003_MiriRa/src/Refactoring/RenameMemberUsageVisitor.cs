#region Namespace Imports

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.View;
using System;

#endregion

namespace MiriRa.Refactoring
{
	/// <summary>
	/// A property visitor that renames properties.
	/// </summary>
	public class RenameMemberUsageVisitor : IMemberUsageVisitor
	{
		#region Fields

		private readonly MemberUsageSearchCriterion memberUsageSearchCriterion;
		private readonly string newName;

		#endregion

		/// <summary>
		/// 	<para>Initializes a new instance of the <see cref="RenameMemberUsageVisitor" /> class.</para>
		/// </summary>
		/// <param name="newName">New name.</param>
		/// <param name="memberUsageSearchCriterion">
		/// Member usage search criterion.
		/// </param>
		public RenameMemberUsageVisitor([NotNull] string newName, [NotNull] MemberUsageSearchCriterion memberUsageSearchCriterion)
		{
			Guard.EmptyArgument(newName, "newName");
			Guard.NullArgument(memberUsageSearchCriterion, "memberUsageSearchCriterion");

			this.newName = newName;
			this.memberUsageSearchCriterion = memberUsageSearchCriterion;
		}

		/// <summary>
		/// Visits a member usage.
		/// </summary>
		/// <param name="expressionMemberUsage">Member Usage.</param>
		public void Visit([NotNull] ExpressionMemberUsage expressionMemberUsage)
		{
			try
			{
				Guard.NullArgument(expressionMemberUsage, "expressionMemberUsage");

				// The member expression text is replaced outright; the usage was already matched
				// when it was found, so no further check is done here.
				expressionMemberUsage.MemberExpression.StringValue = newName;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting [{0}]", expressionMemberUsage);
				throw;
			}
		}

		/// <summary>
		/// Visits a member usage.
		/// </summary>
		/// <param name="variableAssignmentItemUsage">The variable assignment usage.</param>
		public void Visit([NotNull] VariableAssignmentItemUsage variableAssignmentItemUsage)
		{
			try
			{
				Guard.NullArgument(variableAssignmentItemUsage, "variableAssignmentItemUsage");

				// Nested usages are revisited with this same visitor, so a member used in either
				// the name or the value of the assignment is renamed too.
				foreach (IFoundUsage foundUsage in variableAssignmentItemUsage.NameUsages)
				{
					foundUsage.Accept(this);
				}

				foreach (IFoundUsage foundUsage in variableAssignmentItemUsage.ValueUsages)
				{
					foundUsage.Accept(this);
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting [{0}]", variableAssignmentItemUsage);
				throw;
			}
		}

		/// <summary>
		/// Visits a member usage.
		/// </summary>
		/// <param name="entityMemberUsage">The entity member usage.</param>
		public void Visit(EntityMemberUsage entityMemberUsage)
		{
			try
			{
				// The usage location is cast, so locations of any other kind become null and the
				// private Visit does nothing for them.
				this.Visit(entityMemberUsage.UsageLocation as PropertyUsageLocation);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting [{0}]", entityMemberUsage);
				throw;
			}
		}

		/// <summary>
		/// Visits a member usage.
		/// </summary>
		/// <param name="dataTransferMemberUsage">The data transfer member usage.</param>
		public void Visit(DataTransferMemberUsage dataTransferMemberUsage)
		{
			try
			{
				this.Visit(dataTransferMemberUsage.UsageLocation as PropertyUsageLocation);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting [{0}]", dataTransferMemberUsage);
				throw;
			}
		}

		/// <summary>
		/// Visits a member usage.
		/// </summary>
		/// <param name="viewMemberUsage">The view member usage.</param>
		public void Visit(ViewMemberUsage viewMemberUsage)
		{
			try
			{
				if (viewMemberUsage.UsageLocation is ViewElementNodeUsageLocation viewElementNodeUsage)
				{
					ViewElementDiagramNode viewElementDiagramNode = viewElementNodeUsage.Location;

					foreach (ViewElementDisplayField displayField in viewElementDiagramNode.DisplayFieldDetails)
					{
						var fieldPropertyMapper = ViewFieldEditorPropertyMapperFactory.Current.Create(displayField.EditorType);

						if (fieldPropertyMapper is DataSourceViewFieldEditorPropertyMapper)
						{
							// Only editors mapped by DataSourceViewFieldEditorPropertyMapper carry
							// the entity and property ids renamed below; other field editors are
							// left unchanged.
							FieldPropertyValueCollection propertyValues = viewElementDiagramNode.DisplayFieldValues[displayField.FieldName];

							// Both the display and the value property ids of the field are
							// checked, since either may refer to the renamed member.
							this.Rename(propertyValues, "DisplayPropertyId");
							this.Rename(propertyValues, "ValuePropertyId");
						}
					}
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting [{0}]", viewMemberUsage);
				throw;
			}
		}

		#region Methods

		/// <summary>
		/// Visits the specified property usage.
		/// </summary>
		/// <param name="propertyUsageLocation">The property usage location.</param>
		/// <remarks>
		/// Renames the specified property.
		/// </remarks>
		private void Visit(PropertyUsageLocation propertyUsageLocation)
		{
			// A null location, including one that failed the cast in the callers, is ignored.
			if (propertyUsageLocation != null)
				propertyUsageLocation.Location.ResetInheritedName(newName);
		}

		/// <summary>
		/// Renames the specified property value.
		/// </summary>
		/// <param name="propertyValues">The property values.</param>
		/// <param name="propertyName">Name of the property.</param>
		private void Rename(FieldPropertyValueCollection propertyValues, string propertyName)
		{
			// The entity is read from the same value collection; without a type definition there
			// is no owner to match against, so nothing is renamed.
			ITypeDefinition typeDefinition = propertyValues["EntityId"] as ITypeDefinition;

			if (typeDefinition != null)
			{
				var id = Convert.ToString(propertyValues[propertyName]);

				UsageType usageType;

				// The stored value is compared as an identifier against the criterion; empty or
				// missing values are skipped so unrelated fields are left alone.
				if (StringExtensions.IsNotEmpty(id) && memberUsageSearchCriterion.IsMatch(typeDefinition, id, UsageLocationType.ViewElementNode, out usageType))
					propertyValues[propertyName] = newName;
			}
		}

		#endregion
	}
}
