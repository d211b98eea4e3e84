/*
 * Finds where process nodes refer to one data transfer definition or to its descendants, as
 * decided by the search criterion given at construction. Each Visit overload looks only at the
 * parts of its node that can carry a type: a created or source type, a lookup type, the type-check
 * type of each boolean expression, or the model definition an execute node runs. The overloads
 * left empty contribute nothing. Matches go into one set that persists across visits, so a single
 * instance gathers results for a whole walk. Any failure is logged together with the node and then
 * rethrown.
 */
namespace MiriRa.Refactoring
{
	using System;

	using Renravel.Common;
	using Renravel.Common.Collection;
	using MiriRa.DataTransfer;
	using MiriRa.Expression;
	using MiriRa.Process;
	using MiriRa.TypeDefinition;

	public class DataTransferUsageProcessNodeVisitor : IUsageFinderProcessNodeVisitor, IProcessNodeVisitor
	{
		private readonly DataTransferUsageSearchCriterion searchCriterion;
		/// <summary>
		/// Created once in the constructor and never replaced, so usages from every visited node
		/// accumulate here.
		/// </summary>
		private readonly OrderedHashSet<IFoundUsage> foundUsages;

		/// <summary>
		/// Returns the visitor's own set, so callers see usages added by later visits too.
		/// </summary>
		public OrderedHashSet<IFoundUsage> FoundUsages
		{
			get { return this.foundUsages; }
		}

		public DataTransferUsageProcessNodeVisitor(DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion)
		{
			this.searchCriterion = dataTransferUsageSearchCriterion;
			this.foundUsages = new OrderedHashSet<IFoundUsage>();
		}

		/// <summary>
		/// Empty overloads such as this one are node kinds this search does not inspect; they add
		/// nothing to FoundUsages.
		/// </summary>
		public void Visit(AssignNode assignNode)
		{
		}

		public void Visit(CreateNode createNode)
		{
			try
			{
				// EffectiveDataType is passed without a null check here because
				// CheckTypeDefinition already ignores null.
				this.CheckTypeDefinition(createNode.EffectiveDataType, createNode);
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding usages in node [{0}]", createNode);
				// The bare throw keeps the original stack trace, so the walk still stops after the
				// failure is logged.
				throw;
			}
		}

		public void Visit(CreateUiParametersNode createUiParametersNode)
		{
		}

		public void Visit(CustomIlNode customIlNode)
		{
		}

		public void Visit(DataLookupNode dataLookupNode)
		{
		}

		public void Visit(DecisionNode decisionNode)
		{
			try
			{
				this.CheckExpression(decisionNode.BooleanExpression, decisionNode);
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding usages in node [{0}]", decisionNode);
				throw;
			}
		}

		public void Visit(EndNode endNode)
		{
		}

		public void Visit(EvaluationNode evaluationNode)
		{
		}

		public void Visit(ExecuteProcessNode executeProcessNode)
		{
			try
			{
				// Only model definitions that are data transfer definitions are checked, and they
				// are checked directly rather than through a type definition; the resulting usage
				// type is Runtime or InheritedRuntime, never Self.
				if(executeProcessNode.ModelDefinition is IDataTransferDefinition dataTransferDefinition)
				{
					this.CheckDataTransferDefinition(dataTransferDefinition, executeProcessNode);
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding usages in node [{0}]", executeProcessNode);
				throw;
			}
		}

		public void Visit(ListLookupNode listLookupNode)
		{
			try
			{
				ITypeDefinition lookupTypeDefinition = listLookupNode.LookupMemberProviderTypeDefinition;

				// The lookup provider type may be absent; in that case only the criteria are
				// searched.
				if(lookupTypeDefinition != null)
				{
					this.CheckTypeDefinition(lookupTypeDefinition, listLookupNode);
				}

				if(listLookupNode.CriteriaCollection.IsNotEmpty())
				{
					// Each criterion counts only through its type-check type; a match is recorded
					// against the list lookup node itself.
					foreach(BooleanExpression criterion in listLookupNode.CriteriaCollection)
					{
						this.CheckExpression(criterion, listLookupNode);
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding usages in node [{0}]", listLookupNode);
				throw;
			}
		}

		public void Visit(ListManagementNode listManagementNode)
		{
		}

		public void Visit(RaiseErrorsNode raiseErrorsNode)
		{
		}

		public void Visit(RepeatNode repeatNode)
		{
			try
			{
				// A repeat node without a while condition has nothing to search.
				if(repeatNode.WhileCondition != null)
				{
					this.CheckExpression(repeatNode.WhileCondition, repeatNode);
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding usages in node [{0}]", repeatNode);
				throw;
			}
		}

		public void Visit(RunEventNode runEventNode)
		{
		}

		public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
		{
		}

		public void Visit(RunWebServiceNode runWebServiceNode)
		{
		}

		public void Visit(RunExternalProcessNode runExternalProcessNode)
		{
		}

		public void Visit(ScheduleEventNode scheduleEventNode)
		{
		}

		public void Visit(StartNode startNode)
		{
		}

		public void Visit(TestConditionNode testConditionNode)
		{
			try
			{
				// An empty expression list skips the loop; null entries are skipped later in
				// CheckExpression.
				if(testConditionNode.BooleanExpressions.IsNotEmpty())
				{
					foreach(BooleanExpression expression in testConditionNode.BooleanExpressions)
					{
						this.CheckExpression(expression, testConditionNode);
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding usages in node [{0}]", testConditionNode);
				throw;
			}
		}

		public void Visit(TestDecisionNode testDecisionNode)
		{
		}

		public void Visit(ValidationNode validationNode)
		{
			try
			{
				if(validationNode.Validations.IsNotEmpty())
				{
					// Conditions from every validation are searched, but each match is recorded
					// against the whole validation node and not the individual validation.
					foreach(ExpressionProcessValidation validation in validationNode.Validations)
					{
						if(validation.Conditions.IsNotEmpty())
						{
							foreach(BooleanExpression condition in validation.Conditions)
							{
								this.CheckExpression(condition, validationNode);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding usages in node [{0}]", validationNode);
				throw;
			}
		}

		public void Visit(ReverseNode reverseNode)
		{
		}

		public void Visit(EventDataLookupNode eventDataLookupNode)
		{
		}

		public void Visit(PageInstructionNode pageInstructionNode)
		{
		}

		public void Visit(UiActionNode uiActionNode)
		{
		}

		public void Visit(SelectOptionsNode selectOptionsNode)
		{
			try
			{
				// Matches on the source type and on the criteria are recorded separately, so one
				// node can contribute more than one usage.
				if(selectOptionsNode.SourceTypeDefinition != null)
				{
					this.CheckTypeDefinition(selectOptionsNode.SourceTypeDefinition, selectOptionsNode);
				}

				if(selectOptionsNode.CriteriaCollection.IsNotEmpty())
				{
					foreach(BooleanExpression criterion in selectOptionsNode.CriteriaCollection)
					{
						this.CheckExpression(criterion, selectOptionsNode);
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding usages in node [{0}]", selectOptionsNode);
				throw;
			}
		}

		public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
		{
		}

		public void Visit(SaveNode saveNode)
		{
		}

		public void Visit(CommentNode commentNode)
		{
		}

		public void Visit(CreateFromNode createFromNode)
		{
			try
			{
				// CreateAsType is optional; without it the node cannot refer to a data transfer.
				if(createFromNode.CreateAsType != null)
				{
					this.CheckTypeDefinition(createFromNode.CreateAsType, createFromNode);
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding usages in node [{0}]", createFromNode);
				throw;
			}
		}

		public void Visit(DeleteNode deleteNode)
		{
		}

		public void Visit(EventLookupNode eventLookupNode)
		{
		}

		/// <summary>
		/// Only the expression's TypeCheckTypeDefinition is searched, so other parts of a boolean
		/// expression never produce a usage here.
		/// </summary>
		private void CheckExpression(BooleanExpression expression, IProcessNode processNode)
		{
			if(expression != null && expression.TypeCheckTypeDefinition != null)
			{
				this.CheckTypeDefinition(expression.TypeCheckTypeDefinition, processNode);
			}
		}

		private void CheckTypeDefinition(ITypeDefinition typeDefinition, IProcessNode processNode)
		{
			// The type overload of IsMatch decides the usage type and supplies the matched
			// definition, which is null when the inner type's model definition is not a data
			// transfer definition.
			if(typeDefinition != null && this.searchCriterion.IsMatch(typeDefinition, out UsageType usageType, out IDataTransferDefinition matchingDataTransferDefinition))
			{
				this.foundUsages.Add(new DataTransferUsage(matchingDataTransferDefinition, new ProcessNodeUsageLocation(processNode), usageType));
			}
		}

		private void CheckDataTransferDefinition(IDataTransferDefinition dataTransferDefinition, IProcessNode processNode)
		{
			// UsageLocationType.ProcessNode sends IsMatch down its runtime branch, so a match
			// yields Runtime for the definition itself or InheritedRuntime for a descendant.
			if(dataTransferDefinition != null && this.searchCriterion.IsMatch(dataTransferDefinition, UsageLocationType.ProcessNode, out UsageType usageType))
			{
				this.foundUsages.Add(new DataTransferUsage(dataTransferDefinition, new ProcessNodeUsageLocation(processNode), usageType));
			}
		}
	}
}
