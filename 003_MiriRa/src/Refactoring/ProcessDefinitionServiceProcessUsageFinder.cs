/*
 * Finds where a service process is used inside a process definition by making two passes over the
 * same diagram nodes. The first pass checks each node's expressions through a per-expression
 * visitor. The second pass checks nodes that name a service process directly. Both passes match
 * against one shared search criterion. Their results are merged without duplicates into a new
 * list.
 */
namespace MiriRa.Refactoring {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Renravel.Common;
	using Renravel.Common.Attribute;
	using Renravel.Common.Utility;
	using MiriRa.Expression;
	using MiriRa.Process;
	using MiriRa.WebService;

	/// <summary>
	/// A class that finds usages of service processes in a <see cref="IProcessDefinition" />.
	/// </summary>
	public class ProcessDefinitionServiceProcessUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition> {
		#region Private Members...

		/// <summary>
		/// Set once in the constructor and shared by every expression visitor and by the node
		/// visitor.
		/// </summary>
		private readonly ServiceProcessUsageSearchCriterion serviceProcessUsageSearchCriterion;

		#endregion

		#region Private Methods...

		/// <summary>
		/// Handed to ExpressionVisitingProcessNodeVisitor as a method group. Each call builds a
		/// fresh visitor bound to the given root expression and location, so every match it records
		/// points back to that expression.
		/// </summary>
		private IUsageExpressionVisitor CreateExpressionVisitor(IExpression expression, IUsageLocation usageLocation) {
			return new ServiceProcessUsageExpressionVisitor(expression, this.serviceProcessUsageSearchCriterion, usageLocation);
		}

		#endregion

		#region Public Methods...

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessDefinitionServiceProcessUsageFinder"/> class.
		/// </summary>
		/// <param name="serviceProcessUsageSearchCriterion">The service process usage search criterion.</param>
		public ProcessDefinitionServiceProcessUsageFinder([NotNull] ServiceProcessUsageSearchCriterion serviceProcessUsageSearchCriterion) {
			// A null criterion is rejected here, so neither visitor has to check it before calling
			// IsMatch.
			Guard.NullArgument(serviceProcessUsageSearchCriterion, nameof(serviceProcessUsageSearchCriterion));
			this.serviceProcessUsageSearchCriterion = serviceProcessUsageSearchCriterion;
		}

		/// <summary>
		/// Finds the usages.
		/// </summary>
		/// <param name="modelDefinition">The model definition.</param>
		/// <returns>
		/// Returns the found usages.
		/// </returns>
		public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition) {
			try {
				// The guard sits inside the try so a null argument is also logged before it
				// propagates.
				Guard.NullArgument(modelDefinition, nameof(modelDefinition));
				IProcessDiagramModel processDiagramModel = modelDefinition.RetrieveProcessModel();
				var expressionVisitingVisitor = new ExpressionVisitingProcessNodeVisitor(this.CreateExpressionVisitor);

				foreach (IProcessNode node in processDiagramModel.Nodes) {
					// Expression matches collect in expressionVisitingVisitor.FoundUsages, which
					// is read after both passes.
					node.Accept(expressionVisitingVisitor);
				}

				// A new visitor per call keeps its usage list from carrying over between
				// FindUsages calls.
				var serviceProcessUsageFinderVisitor = new ServiceProcessUsageProcessNodeVisitor(this.serviceProcessUsageSearchCriterion);

				foreach (IProcessNode node in processDiagramModel.Nodes) {
					node.Accept(serviceProcessUsageFinderVisitor);
				}

				// Union drops items its Equals considers equal and keeps first-seen order, so
				// expression usages come before node usages. ExpressionServiceProcessUsage
				// compares only its expression, so the same expression found at two locations
				// yields one entry.
				IEnumerable<IFoundUsage> iUsages = expressionVisitingVisitor.FoundUsages.Union(serviceProcessUsageFinderVisitor.ServiceProcessUsages);

				// Copying into a List fixes the lazy Union result, so the caller gets a
				// materialised list it can change.
				return new List<IFoundUsage>(iUsages);
			}
			catch (Exception ex) {
				ExceptionLogger.LogException(ex, "finding service process usages in [{0}]", modelDefinition);
				throw;
			}
		}

		#endregion

		#region Nested Types...

		/// <summary>
		/// A process node visitor that collects the service processes run by process nodes.
		/// </summary>
		private class ServiceProcessUsageProcessNodeVisitor : IProcessNodeVisitor {
			/// <summary>
			/// Grows across every node visited and is exposed directly through
			/// ServiceProcessUsages.
			/// </summary>
			private readonly IList<ServiceProcessUsage> serviceProcessUsages;
			private readonly ServiceProcessUsageSearchCriterion searchCriterion;

			/// <summary>
			/// Gets the found service process usages.
			/// </summary>
			public IList<ServiceProcessUsage> ServiceProcessUsages {
				get {
					return this.serviceProcessUsages;
				}
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ServiceProcessUsageProcessNodeVisitor"/> class.
			/// </summary>
			/// <param name="serviceProcessUsageSearchCriterion">The service process usage search criterion.</param>
			public ServiceProcessUsageProcessNodeVisitor([NotNull] ServiceProcessUsageSearchCriterion serviceProcessUsageSearchCriterion) {
				this.serviceProcessUsages = new List<ServiceProcessUsage>();
				Guard.NullArgument(serviceProcessUsageSearchCriterion, nameof(serviceProcessUsageSearchCriterion));
				this.searchCriterion = serviceProcessUsageSearchCriterion;
			}

			/// <summary>
			/// Node kinds other than RunWebServiceNode add nothing in this pass.
			/// </summary>
			public void Visit(AssignNode node) {
			}

			public void Visit(CreateNode node) {
			}

			public void Visit(CreateUiParametersNode node) {
			}

			public void Visit(CustomIlNode node) {
			}

			public void Visit(DataLookupNode node) {
			}

			public void Visit(DecisionNode node) {
			}

			public void Visit(EndNode node) {
			}

			public void Visit(EvaluationNode node) {
			}

			public void Visit(ExecuteProcessNode node) {
			}

			public void Visit(ListLookupNode node) {
			}

			public void Visit(ListManagementNode node) {
			}

			public void Visit(RaiseErrorsNode node) {
			}

			public void Visit(RepeatNode node) {
			}

			public void Visit(RunEventNode node) {
			}

			public void Visit(RunAsynchronousEventNode node) {
			}

			public void Visit(RunWebServiceNode node) {
				try {
					// A node whose ServiceProcessDefinition is null is skipped. The &&
					// short-circuit means IsMatch is then never called.
					IWebServiceProcessDefinition serviceProcessDefinition = node.ServiceProcessDefinition;
					UsageType usageType;

					if (serviceProcessDefinition != null
					    && this.searchCriterion.IsMatch(serviceProcessDefinition, UsageLocationType.ProcessNode, out usageType)) {
						this.serviceProcessUsages.Add(new ServiceProcessUsage(serviceProcessDefinition, new ProcessNodeUsageLocation(node), usageType));
					}
				}
				catch (Exception ex) {
					// Logs the failing node and rethrows with the original stack, so FindUsages
					// logs it again with the definition.
					ExceptionLogger.LogException(ex, "visiting [{0}]", node);
					throw;
				}
			}

			public void Visit(RunExternalProcessNode node) {
			}

			public void Visit(ScheduleEventNode node) {
			}

			public void Visit(StartNode node) {
			}

			public void Visit(TestConditionNode node) {
			}

			public void Visit(TestDecisionNode node) {
			}

			public void Visit(ValidationNode node) {
			}

			public void Visit(ReverseNode node) {
			}

			public void Visit(EventDataLookupNode node) {
			}

			public void Visit(PageInstructionNode node) {
			}

			public void Visit(UiActionNode node) {
			}

			public void Visit(SelectOptionsNode node) {
			}

			public void Visit(RetrieveEventParametersNode node) {
			}

			public void Visit(SaveNode node) {
			}

			public void Visit(CommentNode node) {
			}

			public void Visit(CreateFromNode node) {
			}

			public void Visit(DeleteNode node) {
			}

			public void Visit(EventLookupNode node) {
			}
		}

		#endregion
	}
}
