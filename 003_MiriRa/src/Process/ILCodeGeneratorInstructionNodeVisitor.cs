/*
 * Turns a tree of process instruction nodes into process IL text. Each Visit overload handles one
 * node kind: it translates the node's expressions through the injected expression translator and
 * emits text through the shared ProcessILTextWriter, and most visits also feed the
 * ReferenceTracker with the types and expressions the output depends on. Local variables go
 * through LocalVariableTracker, whose answer decides whether the writer declares a variable or
 * only assigns to it. Block-opening nodes (if, else if, else, repeat) write only the opening and
 * register a closing action keyed by the node, and that action runs when the NodeFinished event
 * fires for the same node. Lookup visits pass the private criteria translators and
 * translateProperty as callbacks, so the writer renders criteria with this class's variable and
 * type rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

using Renravel.Common;
using Renravel.Common.Collection;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.WebService;

namespace MiriRa.Process
{
	/// <summary>
	/// Holds per-walk state (declared locals and pending block closers) for one process definition
	/// fixed at construction, so an instance serves one generation pass over that definition's
	/// nodes.
	/// </summary>
	public class ILCodeGeneratorInstructionNodeVisitor : InstructionNodeVisitorBase
	{
		#region Instance Fields

		/// <summary>
		/// Every expression translation in this class goes through this translator, and each call
		/// hands translateProperty back to it as the callback for resolving names inside the
		/// expression.
		/// </summary>
		private readonly IExpressionIlTranslator expressionILTranslator;

		/// <summary>
		/// Only the DebugProcess flag is read here. Because the field is readonly,
		/// beginDebuggableScope and endDebuggableScope always see the same value, so debug begin
		/// and end markers are written in matching pairs.
		/// </summary>
		private readonly ModelGenerationFlag                     generationFlags;
		/// <summary>
		/// Records which local variables have been declared. tryDeclaringLocalVariable consults it,
		/// and its boolean answer becomes the declare argument of the writer calls, choosing
		/// between a declaration and a plain assignment.
		/// </summary>
		private readonly LocalVariableTracker                    localVariableTracker;
		/// <summary>
		/// Passed to every type replacement, parse and translation call, so replacement types,
		/// originator entities and parsed expressions all resolve against the same context.
		/// </summary>
		private readonly IOperatingContext                       operatingContext;
		private readonly IProcessDefinition                      processDefinition;
		/// <summary>
		/// Collects the models, types and expressions the generated IL depends on. Visits only add
		/// to it; nothing in this class reads it back.
		/// </summary>
		private readonly ReferenceTracker                        referenceTracker;
		/// <summary>
		/// Maps a block-opening node to the action that closes its block. The if, else-if, else and
		/// repeat visits fill it, and handleNodeFinishedEvent looks it up. Assigning by indexer
		/// means a second visit of the same node replaces the earlier closer instead of throwing.
		/// </summary>
		private readonly IDictionary<IInstructionNode, Action>   scopeEndingActions;
		private readonly IVariableContext                        variableContext;
		private readonly ProcessILTextWriter                     writer;

		#endregion

		#region Construction and Finalization

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ILCodeGeneratorInstructionNodeVisitor(IProcessDefinition processDefinition, ProcessILTextWriter writer,
													 IVariableContext variableContext, IExpressionIlTranslator expressionILTranslator,
													 ReferenceTracker referenceTracker, ModelGenerationFlag generationFlags,
													 IOperatingContext operatingContext)
		{
			// The map is created before the event handler is attached below, because the handler
			// reads it on every finished node.
			this.scopeEndingActions = new Dictionary<IInstructionNode, Action>();
			this.processDefinition = processDefinition;
			this.writer = writer;
			this.variableContext = variableContext;
			this.expressionILTranslator = expressionILTranslator;
			this.referenceTracker = referenceTracker;
			this.generationFlags = generationFlags;
			this.operatingContext = operatingContext;
			// Every finished node now passes through handleNodeFinishedEvent. Nodes with no
			// registered closer are passed over there, so only block-opening nodes cause extra
			// output.
			this.NodeFinished += handleNodeFinishedEvent;
			this.localVariableTracker = new LocalVariableTracker();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Start and end marker nodes write no IL of their own.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IStartInstructionNode startInstruction) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IEndInstructionNode endInstructionNode) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IInputVariableInstructionNode inputVariableInstruction)
		{
			try
			{
				// The inputs section uses the process's classification and the node's page-version
				// setting, so the same variable collection can render differently per process
				// kind.
				this.writer.WriteInputsSection(inputVariableInstruction.VariableDefinitionCollection, this.processDefinition.Classification, inputVariableInstruction.RetrievePageVersion);
			}
			catch (Exception exception)
			{
				// Each visit logs the failure with a description of what was being visited and
				// then rethrows with a bare throw, so callers still receive the original exception
				// and stack trace.
				ExceptionLogger.LogException(exception, "visiting input variable instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IOutputVariableInstructionNode outputVariableInstruction)
		{
			try
			{
				this.writer.WriteOutputsSection(outputVariableInstruction.VariableDefinitionCollection, outputVariableInstruction.ProcessClassification);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting output variable instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(ICustomIlInstructionNode customIlInstructionNode)
		{
			try
			{
				// Models named by the custom IL are recorded before any text checks, so they are
				// tracked even when the IL text is blank.
				this.referenceTracker.AddRange(customIlInstructionNode.ReferencedModels);

				var ilText = customIlInstructionNode.IlText;
				if (!String.IsNullOrWhiteSpace(ilText))
				{
					// Only InputOutput variables are rewritten. Plain Input and Output variables
					// keep their prefixes, and when there are no InputOutput variables the text is
					// written untouched.
					var extrinsicVariables = this.variableContext.VariableDefinitions.Where(o => o.VariableType == VariableType.InputOutput).ToList();
					if (!extrinsicVariables.IsNullOrEmpty())
					{
						StringBuilder pattern = new StringBuilder();
						// Group 1 is the character before the prefix: any non-dot character, the
						// start of the text, or whitespace. A prefix preceded by a dot is
						// therefore part of a member path and is left alone.
						pattern.Append(@"([^.]|^|\s)");
						pattern.AppendFormat(@"({0}|{1})", VariableConstants.InputsPrefix, VariableConstants.OutputsPrefix);
						// Group 3 is an alternation of every InputOutput member name, and group 4
						// is a word boundary so a name only matches in full. With a prefix P and a
						// variable named Total, " PTotal" matches but " PTotalCount" does not.
						pattern.AppendFormat(@"({0})(\b)", String.Join("|", extrinsicVariables.Select(variableDefinition => variableDefinition.MemberName)));

						Regex replacementRegex = new Regex(Convert.ToString(pattern));
						// The replacement keeps groups 1, 3 and 4 and drops group 2, which removes
						// only the prefix. With a prefix P and a variable named Total, "x = PTotal
						// + 1" becomes "x = Total + 1", while "a.PTotal" stays as it is.
						ilText = replacementRegex.Replace(ilText, @"$1$3$4");
					}
				}

				this.writer.WriteCustomIl(ilText);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting custom IL instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IVariableAssignmentInstructionNode variableAssignmentInstruction)
		{
			try
			{
				// The assignment target is rendered first: shortcuts are resolved, the inputs or
				// outputs prefix is added, and member segments pick up originator entity names.
				string responseVariableIL = buildExpressionString(variableAssignmentInstruction.VariableDefinition);

				string value = variableAssignmentInstruction.VerbatimValue;

				// A non-empty verbatim value is written exactly as given, and its expression is
				// neither translated nor scanned for references. Only an empty verbatim value
				// falls back to translating the expression against the destination variable, which
				// may add conversion or cast text.
				if (variableAssignmentInstruction.VerbatimValue.IsEmpty())
				{
					value = translateExpression(variableAssignmentInstruction.Expression, variableAssignmentInstruction.VariableDefinition);
					this.referenceTracker.FindReferences(variableAssignmentInstruction.Expression);
				}

				// A list-valued expression assigned into a member owned by an entity becomes a
				// Replace list operation on the existing collection. isCollectionProperty checks
				// only the owner, so the list check on the expression type is what limits this
				// path to collections.
				if (variableAssignmentInstruction.Expression != null && variableAssignmentInstruction.Expression.DataType != null &&
					variableAssignmentInstruction.Expression.DataType.IsList() &&
					this.isCollectionProperty(variableAssignmentInstruction.VariableDefinition))
				{
					var listItemTypeDefinition = variableAssignmentInstruction.Expression.DataType.InnerTypeDefinition.NormalizedName();
					this.writer.WriteListManagement(ListActionType.Replace, value, responseVariableIL, listItemTypeDefinition, null);
				}
				else
				{
					// Only Local variables can be declared, and only on the first call recorded by
					// the tracker. The result tells WriteAssignment whether to emit a declaration.
					bool isLocalVariableDeclared = this.tryDeclaringLocalVariable(variableAssignmentInstruction.VariableDefinition,
																				  variableAssignmentInstruction);

					this.writer.WriteAssignment(responseVariableIL, value, isLocalVariableDeclared);
				}
			}
			catch (Exception exception)
			{
				// The variable definition for the log message is read through ExceptionLogger.Try
				// rather than directly inside the catch block.
				var variableDefinition = ExceptionLogger.Try(() => variableAssignmentInstruction.VariableDefinition);
				ExceptionLogger.LogException(exception, "visiting variable assignment instruction node for variable [{0}]", variableDefinition);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IListManagementInstructionNode listManagementInstructionNode)
		{
			try
			{
				// The item type is the operating-context replacement of the destination list's
				// inner type. Its qualified name goes to the writer, and its namespace decides
				// below whether it is recorded as a reference.
				var listItemTypeDefinition = listManagementInstructionNode.DestinationListVariable.DataType.InnerTypeDefinition.FindReplacementType(this.operatingContext);
				string listSource = this.translateExpression(listManagementInstructionNode.DestinationListVariable);
				ListActionType listActionType = listManagementInstructionNode.ListActionType;

				if (listManagementInstructionNode.UiParameter != null)
				{
					// UI parameter items carry a member named Value, and its definition is the
					// destination type for translating the parameter value. FirstOrDefault yields
					// null when no such member exists, and translateExpression then applies no
					// conversion.
					var uiParameterProperty = ((ITypeMemberContainer)listItemTypeDefinition.InnerTypeDefinition).Variables.FirstOrDefault(member => member.MemberName == "Value");

					// A single parameter expression takes precedence. Without one, the node's
					// UiParameters expression is translated instead, against the same Value
					// member.
					if (listManagementInstructionNode.UiParameter.Expression != null)
					{
						this.writer.WriteUiParameterListManagement(listActionType, listManagementInstructionNode.UiParameter.Name,
																   this.translateExpression(listManagementInstructionNode.UiParameter.Expression,
																							uiParameterProperty), listSource,
																   listManagementInstructionNode.DestinationListVariable.DataType.InnerTypeDefinition.Name);
					}
					else
					{
						this.writer.WriteUiParameterListManagement(listActionType, listManagementInstructionNode.UiParameter.Name,
																   this.translateExpression(listManagementInstructionNode.UiParameter.UiParameters,
																							uiParameterProperty), listSource,
																   listManagementInstructionNode.DestinationListVariable.DataType.InnerTypeDefinition.Name);
					}

					this.referenceTracker.FindReferences(listManagementInstructionNode.UiParameter.Expression);
				}
				else
				{
					// When there is no modifier item, an empty string is passed as the item text.
					// The qualifier from buildListModifierItemQualifier is null unless the
					// destination path runs through an entity or query service.
					this.writer.WriteListManagement(listActionType,
													listManagementInstructionNode.ListModifierItem != null
														? this.translateExpression(listManagementInstructionNode.ListModifierItem)
														: String.Empty, listSource, this.buildListModifierItemQualifier(listItemTypeDefinition, listManagementInstructionNode.DestinationListVariable),
													listItemTypeDefinition.QualifiedName);

					this.referenceTracker.FindReferences(listManagementInstructionNode.DestinationListVariable);

					// Add and Merge record the modifier item's references and, outside the global
					// namespace, the item type itself, because the generated code names that type.
					if ((listActionType == ListActionType.Add) || (listActionType == ListActionType.Merge))
					{
						this.referenceTracker.FindReferences(listManagementInstructionNode.ListModifierItem);

						if (!listItemTypeDefinition.Namespace.Equals(NamespaceInfo.Global))
						{
							this.referenceTracker.Add(listItemTypeDefinition);
						}
					}

					// Any action whose list argument is required also has its modifier item
					// scanned, so Add or Merge with such an argument is scanned twice against the
					// tracker.
					if (listActionType.RequiresListArgument())
					{
						this.referenceTracker.FindReferences(listManagementInstructionNode.ListModifierItem);
					}
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting list management instruction node");
				throw;
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IConditionalIfInstructionNode conditionalIfInstructionNode)
		{
			try
			{
				// The condition is translated before the block opens. The matching close is
				// registered under this node and written when NodeFinished fires for it, after
				// whatever the block contains.
				var expression = this.translateExpression(conditionalIfInstructionNode.Expression);
				this.writer.WriteBeginIfBlock(expression);
				// With DebugProcess set, a debug scope marker goes inside the new block;
				// endDebuggableIfScope writes its matching end before the block end.
				beginDebuggableScope();
				this.scopeEndingActions[conditionalIfInstructionNode] = endDebuggableIfScope;
				this.referenceTracker.FindReferences(conditionalIfInstructionNode.Expression);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting conditional if instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(ISaveInstructionNode saveInstructionNode)
		{
			try
			{
				// Both the acting user and the entity are translated without a destination
				// variable, so no conversion or cast text is added.
				this.writer.WriteSaveEntity(this.translateExpression(saveInstructionNode.CurrentUserExpression),
											this.translateExpression(saveInstructionNode.EntityExpression));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting save instruction node");
				throw;
			}
		}
				
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IDeleteInstructionNode deleteInstructionNode)
		{
			try
			{
				this.writer.WriteDeleteEntity(this.translateExpression(deleteInstructionNode.CurrentUserExpression),
											this.translateExpression(deleteInstructionNode.EntityExpression));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting delete instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IEventLookupInstructionNode eventLookupInstructionNode)
		{
			try
			{
				var source = eventLookupInstructionNode.Source;
				var resultType = eventLookupInstructionNode.ResultType;
				// A missing maximum stays null and is passed to the writer as null rather than as
				// translated text.
				var maximumResults = eventLookupInstructionNode.MaximumResults == null ?
					null : this.translateExpression(eventLookupInstructionNode.MaximumResults);
				// The source's data type as a complex type. It is passed to
				// translateLookupCriteria, which uses it only when checking for optional Contains
				// properties, and on to the writer.
				var eventCollectionTypeDefinition = source.DataType as IComplexTypeDefinition;


				// Lookup results land first in the intermediate variable; a second assignment
				// further down converts them into the node's own variable.
				var destinationVariable = this.buildExpressionString(eventLookupInstructionNode.IntermediateVariable);
				var isLocalVariableDeclared =
					this.tryDeclaringLocalVariable(eventLookupInstructionNode.IntermediateVariable, eventLookupInstructionNode);

				// A source that is a member access ending on an entity is re-parsed as a queryable
				// path by isFunctionCallExpression. A null result means the source is used
				// unchanged.
				var isFunctionCall = this.isFunctionCallExpression(source);

				var primaryReference = isFunctionCall != null ? isFunctionCall : source;

				// With a translated source S, the query text is S followed by a dot and the
				// EventRegistrations keyword, so the lookup runs over the source's event
				// registrations.
				var queryString = String.Format("{0}.{1}", this.translateLookupCriteria(primaryReference, eventCollectionTypeDefinition, null),
												ProcessIlKeywordProviderService.EventRegistrations);

				this.writer.WriteLookup(ProcessIlKeywordProviderService.List, destinationVariable, queryString, eventCollectionTypeDefinition,
										resultType, eventLookupInstructionNode.SortCriteriaCollection, eventLookupInstructionNode.CriteriaExpressions,
										isLocalVariableDeclared, maximumResults, eventLookupInstructionNode.VariableDefinitions,
										this.lookupCriteriaTranslator, eventLookupInstructionNode.IsSortCriteriaDynamic, this.translateProperty);

				// The result variable is declared separately from the intermediate one, so each
				// variable gets its own declare decision from the tracker.
				var resultVariableDeclared = this.tryDeclaringLocalVariable(eventLookupInstructionNode.Variable, eventLookupInstructionNode);

				// An Array result uses the array conversion, and every other result type uses the
				// single-item conversion.
				var arrayToSingleFunctionName = eventLookupInstructionNode.ResultType == ResultType.Array
					? ProcessIlKeywordProviderService.ConvertEventRegistrationArray
					: ProcessIlKeywordProviderService.ConvertEventRegistration;

				// With an intermediate variable I, this builds text of the form
				// Event.ConvertEventRegistration( I ), using the keyword values, which is then
				// assigned to the node's variable.
				string listSource = string.Format("{0}.{1}( {2} )", ProcessIlKeywordProviderService.Event, arrayToSingleFunctionName, destinationVariable);
				this.writer.WriteAssignment(this.buildExpressionString(eventLookupInstructionNode.Variable),
										    listSource,
											resultVariableDeclared);

				// References come from the node's built criteria expressions rather than from the
				// raw criteria, so each expression the node builds is scanned.
				this.referenceTracker.FindReferences(eventLookupInstructionNode.BuildCriteriaExpressions(this.operatingContext));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting list lookup instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IRetrieveEventHistoryInstructionNode retrieveEventHistoryInstructionNode)
		{
			try
			{
				// The declaration check runs before any text is built, and the same intermediate
				// variable is both the declared variable and the list target passed to the writer.
				var isLocalVariableDeclared = this.tryDeclaringLocalVariable(retrieveEventHistoryInstructionNode.IntermediateVariable, retrieveEventHistoryInstructionNode);

				// Only LookupMode.After selects the after variant; every other mode gets the
				// before variant.
				var functionName = retrieveEventHistoryInstructionNode.LookupMode == LookupMode.After ? ProcessIlKeywordProviderService.RetrieveHistoryAfter :
																										ProcessIlKeywordProviderService.RetrieveHistoryBefore;

				var listSource = this.buildExpressionString(retrieveEventHistoryInstructionNode.IntermediateVariable);
				var entityToFindRegistrationFor = this.buildExpressionString(retrieveEventHistoryInstructionNode.UiEventVariable);

				this.writer.WriteRetrieveEventHistory(isLocalVariableDeclared, listSource, functionName, entityToFindRegistrationFor,
				                                      retrieveEventHistoryInstructionNode.SourceTypeDefinition.Name);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting retrieve event history instruction node");
				throw;
			}
		}
				
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IEventDataLookupInstructionNode eventDataLookupInstructionNode)
		{
			try
			{
				var responseVariable = eventDataLookupInstructionNode.Variable;
				var resultType = eventDataLookupInstructionNode.ResultType;
				var maximumResults = (eventDataLookupInstructionNode.MaximumResults == null) ?
						null : this.translateExpression(eventDataLookupInstructionNode.MaximumResults);

				// The declare check runs before the IL path is built; both refer to the node's
				// single response variable.
				var isLocalVariableDeclared = this.tryDeclaringLocalVariable(eventDataLookupInstructionNode.Variable, eventDataLookupInstructionNode);

				var responseVariableIL = this.buildExpressionString(responseVariable);

				// The source list is rendered as a variable path, not translated as an expression,
				// so it must be a variable the context can resolve.
				this.writer.WriteLookup(ProcessIlKeywordProviderService.List, responseVariableIL,
										this.buildExpressionString(eventDataLookupInstructionNode.SourceList),
										eventDataLookupInstructionNode.Source, resultType,
				                        eventDataLookupInstructionNode.SortCriteriaCollection, 
										eventDataLookupInstructionNode.CriteriaExpressions, isLocalVariableDeclared, maximumResults,
										eventDataLookupInstructionNode.VariableDefinitions, this.lookupCriteriaTranslator,
										eventDataLookupInstructionNode.IsSortCriteriaDynamic, this.translateProperty);

				this.referenceTracker.FindReferences(eventDataLookupInstructionNode.BuildCriteriaExpressions(this.operatingContext));

				// With dynamic sorting, sort property names and order expressions are evaluated in
				// the generated code, so they are scanned for references as well.
				if (eventDataLookupInstructionNode.IsSortCriteriaDynamic)
				{
					this.captureSortReferences(eventDataLookupInstructionNode.SortCriteriaCollection);
				}

				// Types in the global namespace are never recorded; only types from other
				// namespaces become references.
				if (!eventDataLookupInstructionNode.Source.Namespace.Equals(NamespaceInfo.Global))
				{
					this.referenceTracker.Add(eventDataLookupInstructionNode.Source);
				}
			}
			catch (Exception exception)
			{
				var sourceType = ExceptionLogger.Try(() => Convert.ToString(eventDataLookupInstructionNode.Source));
				var responseVariable = ExceptionLogger.Try(() => eventDataLookupInstructionNode.Variable);
				ExceptionLogger.LogException(exception, "visiting event data lookup instruction node from source type [{0}] for variable [{1}]",
											 sourceType, responseVariable);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IDebugBeginProcessInstructionNode debugBeginProcessInstructionNode)
		{
			try
			{
				this.writer.WriteDebugBeginProcess();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting {0}", debugBeginProcessInstructionNode);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IDebugEndProcessInstructionNode debugEndProcessInstructionNode)
		{
			try
			{
				this.writer.WriteDebugEndProcess();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting {0}", debugEndProcessInstructionNode);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IDebugSetVariableValueInstructionNode debugSetVariableValueInstructionNode)
		{
			try
			{
				// The member name is the label for the debug value, while the IL path, with prefix
				// and member segments, is the expression whose value is captured.
				var variableName = debugSetVariableValueInstructionNode.VariableDefinition.MemberName;
				this.writer.WriteDebugSetVariable(variableName, buildExpressionString(debugSetVariableValueInstructionNode.VariableDefinition));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting {0}", debugSetVariableValueInstructionNode);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IDebugBeginInstructionInstructionNode debugBeginInstructionInstructionNode)
		{
			try
			{
				// Both identifiers go to the writer as strings: the process definition that owns
				// the node's diagram and the id of the process node itself.
				this.writer.WriteDebugBeginInstruction(Convert.ToString(debugBeginInstructionInstructionNode.ProcessNode.DiagramContext.ProcessDefinition.Id),
													   Convert.ToString(debugBeginInstructionInstructionNode.ProcessNode.Id));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting {0}", debugBeginInstructionInstructionNode);
				throw;
			}
		}
				
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IConditionalElseIfInstructionNode conditionalElseIfInstructionNode)
		{
			try
			{
				// Handled like an if: the condition is translated, the block opens, a debug scope
				// begins, and endDebuggableElseIfScope closes it when the node finishes.
				var expression = this.translateExpression(conditionalElseIfInstructionNode.Expression);
				this.writer.WriteBeginElseIfBlock(expression);
				beginDebuggableScope();
				this.scopeEndingActions[conditionalElseIfInstructionNode] = endDebuggableElseIfScope;
				this.referenceTracker.FindReferences(conditionalElseIfInstructionNode.Expression);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting conditional else if instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IConditionalElseInstructionNode conditionalElseInstructionNode)
		{
			try
			{
				// No condition is translated for an else, so it adds no references.
				this.writer.WriteBeginElseBlock();
				beginDebuggableScope();
				// The else block closes through debugInstructionEnd, which writes the same debug
				// end and block end as the other closers.
				this.scopeEndingActions[conditionalElseInstructionNode] = debugInstructionEnd;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting conditional else instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(ICreateInstructionNode createInstructionNode)
		{
			try
			{
				// The created object's target is rendered first; the type used for members and
				// naming is the operating-context replacement of the node's type.
				var responseVariable = buildExpressionString(createInstructionNode.VariableDefinition);
				var typeDefinition = createInstructionNode.TypeDefinition.FindReplacementType(this.operatingContext);

				var properties = new Dictionary<string, string>();

				// Each listed property becomes a name-to-IL-text entry. Properties without a value
				// are still added with a null value, so the writer receives every listed property.
				foreach (var property in createInstructionNode.Properties)
				{
					string name = Convert.ToString(property.Name);

					string value = null;
					if (property.Value != null)
					{
						// The member is looked up by name on the replacement type. When the type
						// has no members, or the match is not a variable definition, the value is
						// translated with no destination and gets no conversion.
						var memberTypeDefinition = typeDefinition.HasMembers
							? ((ITypeMemberContainer)typeDefinition).Members.FirstOrDefault(definition => definition.MemberName == name) as IVariableDefinition
							: null;

						value = translateExpression(property.Value, memberTypeDefinition);

						if (memberTypeDefinition != null)
						{
							// A member with an originator entity gets that entity's normalized
							// name in front of its own name. For example, a property Code whose
							// originator normalizes to Account is written as AccountCode.
							var originatorEntity = TranslationModelManagementService.Current.FindOriginatorEntity(memberTypeDefinition, this.operatingContext);
							if (originatorEntity != null)
							{
								name = originatorEntity.NormalizedName() + name;
							}
						}
					}

					// Dictionary.Add throws ArgumentException on a repeated key, so two properties
					// that end up with the same name after prefixing make the visit fail.
					properties.Add(name, value);
				}

				// Dynamic creation adds two system properties carrying the base type name and the
				// runtime type expression, alongside the listed properties.
				if (createInstructionNode.IsDynamic)
				{
					this.addDynamicProperties(properties, typeDefinition, createInstructionNode.DynamicTypeProvider);
				}

				var isLocalVariableDeclared = this.tryDeclaringLocalVariable(createInstructionNode.VariableDefinition, createInstructionNode);

				// Dynamic creation writes one of the dynamic-create keywords in place of a type
				// name; otherwise the replacement type's normalized name is used.
				var typeName = this.getCreateExpressionTypeName(createInstructionNode.IsDynamic, typeDefinition);

				this.writer.WriteVariableInitializationIl(responseVariable, typeDefinition, typeName, properties, isLocalVariableDeclared);

				// The namespace check and the recorded reference use the node's own type and its
				// inner type, not the replacement type used for the generated text.
				if (!createInstructionNode.TypeDefinition.Namespace.Equals(NamespaceInfo.Global))
				{
					this.referenceTracker.Add(createInstructionNode.TypeDefinition.InnerTypeDefinition);
				}

				// Only properties that had a value are scanned, matching the ones that were
				// translated above.
				this.referenceTracker.FindReferences(createInstructionNode.Properties.Where(property => property.Value != null).Select(property => property.Value));
			}
			catch (Exception exception)
			{
				var variableDefinition = ExceptionLogger.Try(() => createInstructionNode.VariableDefinition);
				var createType = ExceptionLogger.Try(() => Convert.ToString(createInstructionNode.TypeDefinition));
				ExceptionLogger.LogException(exception, "visiting create instruction node for variable [{0}] of type [{1}]",
				                             variableDefinition, createType);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(ICreateUiParametersInstructionNode createUiParametersInstructionNode)
		{
			try
			{
				// The list is initialised with no property map and then filled one parameter at a
				// time through Add operations on the same variable.
				var responseVariable = buildExpressionString(createUiParametersInstructionNode.VariableDefinition);
				var uiParametersListTypeDefinition = createUiParametersInstructionNode.UiParametersListTypeDefinition.FindReplacementType(this.operatingContext);

				var isLocalVariableDeclared = this.tryDeclaringLocalVariable(createUiParametersInstructionNode.VariableDefinition, createUiParametersInstructionNode);

				this.writer.WriteVariableInitializationIl(responseVariable, uiParametersListTypeDefinition, uiParametersListTypeDefinition.NormalizedName(), null, isLocalVariableDeclared);

				// The Value member of the list's item type is the destination for every parameter
				// value, so each value is converted to that member's type.
				var valueProperty = ((ITypeMemberContainer)uiParametersListTypeDefinition.InnerTypeDefinition).Variables.FirstOrDefault(member => member.MemberName == "Value");

				foreach (var parameter in createUiParametersInstructionNode.Parameters)
				{
					var expression = this.translateExpression(parameter.Value, valueProperty);

					this.writer.WriteUiParameterListManagement(ListActionType.Add, Convert.ToString(parameter.Name), expression,
															   responseVariable, uiParametersListTypeDefinition.InnerTypeDefinition.Name);
				}

				this.referenceTracker.FindReferences(createUiParametersInstructionNode.Parameters.Where(parameter => parameter.Value != null).Select(parameter => parameter.Value));
			}
			catch (Exception exception)
			{
				var variableDefinition = ExceptionLogger.Try(() => createUiParametersInstructionNode.VariableDefinition);
				ExceptionLogger.LogException(exception, "visiting create UI parameters instruction node for variable [{0}]",
				                             variableDefinition);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void Visit(IDataLookupInstructionNode dataLookupInstruction)
		{
			try
			{
				// The source's normalized name is the response type text for both the simple and
				// the complex writer.
				var responseTypeDefinition = dataLookupInstruction.Source.NormalizedName();
				var responseVariable = dataLookupInstruction.Variable;
				var resultType = dataLookupInstruction.ResultType;
				var maximumResults = dataLookupInstruction.MaximumResults == null ? null : this.translateExpression(dataLookupInstruction.MaximumResults);

				var isLocalVariableDeclared = this.tryDeclaringLocalVariable(dataLookupInstruction.Variable, dataLookupInstruction);

				var responseVariableIL = this.buildExpressionString(responseVariable);

				// ComplexLookupHelper decides which path applies. The complex path prepares its
				// own criteria and records referenced types from them; the simple path scans
				// criteria expressions and dynamic sort expressions.
				if (ComplexLookupHelper.IsComplexDataLookup(dataLookupInstruction))
				{
					this.writeComplexDataLookup(dataLookupInstruction, responseVariableIL, responseTypeDefinition, resultType, isLocalVariableDeclared, maximumResults);
				}
				else
				{
					this.writer.WriteLookup(ProcessIlKeywordProviderService.Data, responseVariableIL, responseTypeDefinition, dataLookupInstruction.Source, resultType,
											dataLookupInstruction.SortCriteriaCollection, dataLookupInstruction.CriteriaExpressions, isLocalVariableDeclared, maximumResults,
											dataLookupInstruction.VariableDefinitions, this.lookupCriteriaTranslator, dataLookupInstruction.IsSortCriteriaDynamic, this.translateProperty);

					this.referenceTracker.FindReferences(dataLookupInstruction.BuildCriteriaExpressions(this.operatingContext));

					if (dataLookupInstruction.IsSortCriteriaDynamic)
					{
						this.captureSortReferences(dataLookupInstruction.SortCriteriaCollection);
					}
				}

				// This namespace check runs on both paths, so a non-global source type is always
				// recorded.
				if (!dataLookupInstruction.Source.Namespace.Equals(NamespaceInfo.Global))
				{
					this.referenceTracker.Add(dataLookupInstruction.Source);
				}
			}
			catch (Exception exception)
			{
				var sourceType = ExceptionLogger.Try(() => Convert.ToString(dataLookupInstruction.Source));
				var responseVariable = ExceptionLogger.Try(() => dataLookupInstruction.Variable);
				ExceptionLogger.LogException(exception, "visiting data lookup instruction node from source type [{0}] for variable [{1}]",
				                             sourceType, responseVariable);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IExecuteProcessInstructionNode executeProcessInstruction)
		{
			try
			{
				// Without a model expression an empty string is passed as the model text.
				var model = executeProcessInstruction.ModelVariableExpression != null ? this.translateExpression(executeProcessInstruction.ModelVariableExpression) : String.Empty;
				var process = executeProcessInstruction.GetEffectiveProcessName();

				var inputVariableAssignments = new NameValuePairCollection<string, string>();
				var runProcessType = executeProcessInstruction.RunProcessType;
				// Assignments with no value are skipped. Each remaining value is translated
				// against its target input variable and keyed by that variable's id.
				foreach (var variableInputAssignment in executeProcessInstruction.InputVariableAssignments.Where(assignment => assignment.Value != null))
				{
					var variableDefinition = variableInputAssignment.Key;
					var expression = this.translateExpression(variableInputAssignment.Value, variableDefinition);
					inputVariableAssignments.Add(variableDefinition.VariableId, expression);
				}

				// Only these four run types record the model definition as a reference; other run
				// types reference it only by name.
				if (executeProcessInstruction.RunProcessType.HasAnyMatch(RunProcessType.EntityStatic, RunProcessType.Element, RunProcessType.View, RunProcessType.DataTransfer))
				{
					this.referenceTracker.Add(executeProcessInstruction.ModelDefinition);
				}

				// The namespace text is the model's name, except for entity models, which use the
				// entity's normalized name.
				string runProcessNamespace = executeProcessInstruction.ModelDefinition.Name;
				if (executeProcessInstruction.ModelDefinition.ModelType == ModelType.Entity)
				{
					runProcessNamespace = ((IEntityDefinition)executeProcessInstruction.ModelDefinition).NormalizedName();
				}

				// Execute-process calls are never run as events here; the final argument is always
				// false.
				this.writer.WriteExecuteProcess(runProcessType, model, runProcessNamespace, process, executeProcessInstruction.ResultVariable.VariableId,
				                                executeProcessInstruction.GetOutputAccessor(), executeProcessInstruction.SuppressValidations,
				                                inputVariableAssignments, false);

				this.referenceTracker.FindReferences(executeProcessInstruction.InputVariableAssignments.Where(assignment => assignment.Value != null).Select(assignment => assignment.Value));
			}
			catch (Exception exception)
			{
				var processModel = ExceptionLogger.Try(() => Convert.ToString(executeProcessInstruction.ModelDefinition));
				var process = ExceptionLogger.Try(() => Convert.ToString(executeProcessInstruction.ProcessProperty.ProcessDefinition));
				ExceptionLogger.LogException(exception, "visiting execute process instruction node for model [{0}] and process [{1}]", processModel, process);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IRunWebServiceInstructionNode runWebServiceInstructionNode)
		{
			try
			{
				var inputVariableAssignments = new NameValuePairCollection<string, string>();

				// Values are translated against their target variables, so conversions are applied
				// before the service inputs are written.
				foreach (var variableInputAssignment in runWebServiceInstructionNode.InputVariableAssignments.Where(assignment => assignment.Value != null))
				{
					var variableDefinition = variableInputAssignment.Key;
					var expression = this.translateExpression(variableInputAssignment.Value, variableDefinition);
					inputVariableAssignments.Add(variableDefinition.VariableId, expression);
				}

				if (runWebServiceInstructionNode.ServiceProcessDefinition.IsRenravelWebService)
				{
					// A service definition with this flag set receives an extra input whose value
					// is the quoted literal "Yes" or "No", taken from the node's run-as-event
					// setting.
					inputVariableAssignments.Add(ProcessIlKeywordProviderService.IsServiceEvent, runWebServiceInstructionNode.RunAsEvent ? "\"Yes\"" : "\"No\"");
				}

				// getRunProcessTypeFor throws NotSupportedException for any model type other than
				// SOAP, gRPC or REST service processes, which ends the visit through the catch
				// below.
				var runProcessType = this.getRunProcessTypeFor(runWebServiceInstructionNode.ServiceProcessDefinition);
				// The process is named as namespace name, a dot, then process name; for example,
				// namespace Billing with process Charge gives "Billing.Charge".
				string process = string.Format("{0}.{1}", runWebServiceInstructionNode.ServiceProcessDefinition.Namespace.Name, runWebServiceInstructionNode.ServiceProcessDefinition.Name);

				this.writer.WriteExecuteProcess(runProcessType, String.Empty, String.Empty, process, runWebServiceInstructionNode.ResultVariable.VariableId,
												runWebServiceInstructionNode.ServiceProcessDefinition.Name, runWebServiceInstructionNode.SuppressValidations,
												inputVariableAssignments, runWebServiceInstructionNode.RunAsEvent);

				this.referenceTracker.FindReferences(runWebServiceInstructionNode.InputVariableAssignments.Where(assignment => assignment.Value != null).Select(assignment => assignment.Value));
			}
			catch (Exception exception)
			{
				var serviceName = ExceptionLogger.Try(() => runWebServiceInstructionNode.ServiceProcessDefinition);
				ExceptionLogger.LogException(exception, "visiting run web service instruction node for service [{0}]", serviceName);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IRunExternalProcessInstructionNode runExternalProcessInstructionNode)
		{
			try
			{
				var inputVariableAssignments = new NameValuePairCollection<string, string>();

				foreach (KeyValuePair<IVariableDefinition, IExpression> variableInputAssignment in runExternalProcessInstructionNode.InputVariableAssignments)
				{
					// Entries equal to the default pair, or with no value, are skipped; the rest
					// are translated against their target variables.
					if (!variableInputAssignment.Equals(default(KeyValuePair<IVariableDefinition, IExpression>)) && variableInputAssignment.Value != null)
					{
						var variableDefinition = variableInputAssignment.Key;
						var expression = this.translateExpression(variableInputAssignment.Value, variableDefinition);
						inputVariableAssignments.Add(variableDefinition.VariableId, expression);
					}
				}

				string process = string.Format("{0}.{1}", runExternalProcessInstructionNode.ExternalProcessDefinition.Namespace.Name, runExternalProcessInstructionNode.ExternalProcessDefinition.Name);

				// External processes are always written with the ExternalReference run type and an
				// empty model text, without suppressing validations and never as an event.
				this.writer.WriteExecuteProcess(RunProcessType.ExternalReference, String.Empty, runExternalProcessInstructionNode.ExternalProcessDefinition.Namespace.Name,
				runExternalProcessInstructionNode.ExternalProcessDefinition.Name, process, this.buildExpressionString(runExternalProcessInstructionNode.ResultVariable), false,
				inputVariableAssignments, false);

				this.referenceTracker.FindReferences(
					runExternalProcessInstructionNode.InputVariableAssignments
						.Where(assignment => assignment.Value != null)
						.Select(assignment => assignment.Value));
			}
			catch (Exception exception)
			{
				var externalProcessName = ExceptionLogger.Try(() => runExternalProcessInstructionNode.ExternalProcessDefinition);
				ExceptionLogger.LogException(exception, "visiting run external process instruction node for External Process [{0}]", externalProcessName);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IScheduleEventInstructionNode scheduleEventInstruction)
		{
			try
			{
				// The event source and effective date are always translated, while the user and
				// the target event are optional and become null when absent.
				var entityIL = this.translateExpression(scheduleEventInstruction.EventSourceVariable);
				var effectiveIL = this.translateExpression(scheduleEventInstruction.EffectiveDate);
				var userIL = scheduleEventInstruction.UserVariable == null ?
					null : this.translateExpression(scheduleEventInstruction.UserVariable);
				var targetEvent = scheduleEventInstruction.ConvertedEventVariableDefinition == null ?
					null : scheduleEventInstruction.ConvertedEventVariableDefinition.MemberName;
				var processNamespace = scheduleEventInstruction.ProcessProperty.ProcessDefinition.LocalizedQualifiedName;
				var inputVariableAssignments = new NameValuePairCollection<string, string>();
				// Unlike the execute-process visits, these values are translated without a
				// destination variable, so no conversion text is added.
				foreach (var variableInputAssignment in scheduleEventInstruction.InputVariableAssignments)
				{
					if (variableInputAssignment.Value != null)
					{
						var variable = variableInputAssignment.Key.VariableId;
						var expression = this.translateExpression(variableInputAssignment.Value);
						inputVariableAssignments.Add(variable, expression);
					}
				}

				this.writer.WriteScheduleEvent(entityIL, effectiveIL, processNamespace, userIL, targetEvent, inputVariableAssignments);

				// Only the effective date and input values are scanned; the event source and user
				// expressions are not.
				this.referenceTracker.FindReferences(scheduleEventInstruction.EffectiveDate);
				this.referenceTracker.FindReferences(scheduleEventInstruction.InputVariableAssignments.Where(assignment => assignment.Value != null).Select(assignment => assignment.Value));
			}
			catch (Exception exception)
			{
				var processName = ExceptionLogger.Try(() => Convert.ToString(scheduleEventInstruction.ProcessProperty.ProcessDefinition));
				var entityName = ExceptionLogger.Try(() => Convert.ToString(scheduleEventInstruction.EventSourceVariable));
				ExceptionLogger.LogException(exception, "visiting schedule event instruction node for process [{0}] on variable [{1}]", processName, entityName);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IRunEventInstructionNode runEventInstruction)
		{
			try
			{
				// IfNotNull makes each part optional, so any of user, target process, source, date
				// and event may reach the writer as null.
				var userVariableIL = runEventInstruction.UserVariable.IfNotNull(expression => this.translateExpression(expression));
				var targetProcess = runEventInstruction.ProcessProperty.IfNotNull(property => property.ProcessDefinition.LocalizedQualifiedName);
				var sourceEntityIL = runEventInstruction.EventSourceVariable.IfNotNull(expression => this.translateExpression(expression));
				var effectiveDateIL = runEventInstruction.EffectiveDate.IfNotNull(expression => this.translateExpression(expression));
				var targetEvent = runEventInstruction.ConvertedEventVariableDefinition.IfNotNull(variableDefinition => variableDefinition.MemberName);

				var inputVariableAssignments = new NameValuePairCollection<string, string>();
				// Only Default and View run event types carry input assignments; for other types
				// the collection stays empty even when the node lists inputs.
				if (runEventInstruction.RunEventType == RunEventType.Default || runEventInstruction.RunEventType == RunEventType.View)
				{
					foreach (var variableInputAssignment in runEventInstruction.InputVariableAssignments)
					{
						if (variableInputAssignment.Value != null)
						{
							var variable = variableInputAssignment.Key.VariableId;
							var expression = this.translateExpression(variableInputAssignment.Value);
							inputVariableAssignments.Add(variable, expression);
						}
					}
				}
				this.writer.WriteRunEvent(runEventInstruction.RunEventType, userVariableIL, targetProcess, sourceEntityIL, effectiveDateIL,
				                          targetEvent, inputVariableAssignments);

				// The effective date is scanned only when present, and input values only when the
				// node has any.
				if (runEventInstruction.EffectiveDate != null)
				{
					this.referenceTracker.FindReferences(runEventInstruction.EffectiveDate);
				}
				if (runEventInstruction.InputVariableAssignments.IsNotEmpty())
				{
					this.referenceTracker.FindReferences(
						runEventInstruction.InputVariableAssignments.Where(assignment => assignment.Value != null).Select(assignment => assignment.Value));
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting run event instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IRunAsynchronousEventInstructionNode runAsynchronousEventInstruction)
		{
			try
			{
				var entityIL = this.translateExpression(runAsynchronousEventInstruction.EventSourceVariable);
				var effectiveIL = this.translateExpression(runAsynchronousEventInstruction.EffectiveDate);
				// A null or empty priority is passed as null, so the writer receives no priority
				// text.
				var priorityIL = runAsynchronousEventInstruction.ExecutionPriority.IsNullOrEmpty() ? null :
					this.translateExpression(runAsynchronousEventInstruction.ExecutionPriority);
				var processNamespace = runAsynchronousEventInstruction.ProcessProperty.ProcessDefinition.LocalizedQualifiedName;
				var inputVariableAssignments = new NameValuePairCollection<string, string>();
				foreach (var variableInputAssignment in runAsynchronousEventInstruction.InputVariableAssignments)
				{
					if (variableInputAssignment.Value != null)
					{
						var variable = variableInputAssignment.Key.VariableId;
						var expression = this.translateExpression(variableInputAssignment.Value);
						inputVariableAssignments.Add(variable, expression);
					}
				}

				this.writer.WriteRunAsynchronousEvent(entityIL, effectiveIL, processNamespace, priorityIL, inputVariableAssignments);

				this.referenceTracker.FindReferences(runAsynchronousEventInstruction.EffectiveDate);
				this.referenceTracker.FindReferences(runAsynchronousEventInstruction.InputVariableAssignments.Where(assignment => assignment.Value != null).Select(assignment => assignment.Value));
			}
			catch (Exception exception)
			{
				var processName = ExceptionLogger.Try(() => Convert.ToString(runAsynchronousEventInstruction.ProcessProperty.ProcessDefinition));
				var entityName = ExceptionLogger.Try(() => Convert.ToString(runAsynchronousEventInstruction.EventSourceVariable));
				ExceptionLogger.LogException(exception, "visiting run asynchronous event instruction node for process [{0}] on variable [{1}]", processName, entityName);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IRetrieveEventParametersInstructionNode retrieveEventParametersInstructionNode)
		{
			try
			{
				// The converted event variable is rendered once and shared by every mapping below.
				var eventVariable = this.buildExpressionString(retrieveEventParametersInstructionNode.ConvertedEventVariableDefinition);
				if (retrieveEventParametersInstructionNode.VariableMappings.IsNotEmpty())
				{
					foreach (var variableMapping in retrieveEventParametersInstructionNode.VariableMappings)
					{
						// Each mapped model variable gets its own declare decision, all recorded
						// against this one node.
						var isLocalVariableDeclared = this.tryDeclaringLocalVariable(variableMapping.Key, retrieveEventParametersInstructionNode);

						var parentVariableDefinition = variableMapping.Value;
						var modelVariable = this.buildExpressionString(variableMapping.Key);
						this.writer.WriteEventParameterVariableMapping(isLocalVariableDeclared, parentVariableDefinition, modelVariable,
																	   retrieveEventParametersInstructionNode.IntermediateVariableNameSuffix, eventVariable);

						// The parent variable's data type is recorded unless it lives in the
						// global namespace.
						if (!parentVariableDefinition.DataType.Namespace.Equals(NamespaceInfo.Global))
						{
							this.referenceTracker.Add(parentVariableDefinition.DataType);
						}
					}
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting retrieve event parameters instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(ISelectOptionsInstructionNode selectOptionsInstructionNode)
		{
			try
			{
				// Options are looked up into the option source variable by member name, always as
				// an Array, always declared, with no maximum. A list source uses List and a data
				// source uses Data.
				this.writer.WriteLookup(selectOptionsInstructionNode.IsListSource ? ProcessIlKeywordProviderService.List :
				                        ProcessIlKeywordProviderService.Data, selectOptionsInstructionNode.OptionSourceVariable.MemberName,
				                        this.extractOptionSourceTypeName(selectOptionsInstructionNode), selectOptionsInstructionNode.Source,
				                        ResultType.Array, selectOptionsInstructionNode.SortCriteriaCollection, 
										selectOptionsInstructionNode.CriteriaExpressions, true, null,
				                        selectOptionsInstructionNode.VariableDefinitions, this.lookupCriteriaTranslator,
										selectOptionsInstructionNode.IsSortCriteriaDynamic, this.translateProperty);

				var selectFieldVariable = this.buildExpressionString(selectOptionsInstructionNode.SelectFieldVariable);
				var loopVariable = this.buildExpressionString(selectOptionsInstructionNode.OptionLoopVariable);
				var currentOptionIL = this.buildExpressionString(selectOptionsInstructionNode.CurrentOptionVariable);
				var optionSourceIL = this.buildExpressionString(selectOptionsInstructionNode.OptionSourceVariable);

				// The loop is opened and closed within this visit with WriteEndBlock, not through
				// a registered closer, so no debug scope is written around it.
				this.writer.WriteSelectOptionsInitialization(selectFieldVariable);
				this.writer.WriteBeginForEachLoop(optionSourceIL, loopVariable);

				// Property names in the display expression are rewritten onto the loop variable,
				// and the text is then wrapped according to the display property's type.
				var valueText = this.tryExtractingExpressionText(loopVariable, selectOptionsInstructionNode.Source,
				                                                 selectOptionsInstructionNode.DisplayProperty);
				valueText = this.tryAppendingProperty(valueText, selectOptionsInstructionNode.DisplayProperty.DataType);

				string valueStr;
				// With a value property, the loop variable's member of that name is wrapped by its
				// type. Without one, the loop variable itself is converted to an id string.
				if (selectOptionsInstructionNode.ValueProperty != null)
				{
					var valueTypeDefinition = TypeDefinitionService.Current.FindById(selectOptionsInstructionNode.ValueProperty.PropertyTypeId);
					valueStr = this.tryAppendingProperty(loopVariable + "." + selectOptionsInstructionNode.ValueProperty.Name, valueTypeDefinition);
				}
				else
				{
					valueStr = this.appendIdProperty(loopVariable);
				}

				this.writer.WriteSelectOption(selectFieldVariable, selectOptionsInstructionNode.OptionLoopVariable.MemberName,
				                              valueText, valueStr, currentOptionIL);

				this.writer.WriteEndBlock();

				this.referenceTracker.FindReferences(selectOptionsInstructionNode.BuildCriteriaExpressions(this.operatingContext));

				if (selectOptionsInstructionNode.IsSortCriteriaDynamic)
				{
					this.captureSortReferences(selectOptionsInstructionNode.SortCriteriaCollection);
				}

				if (!selectOptionsInstructionNode.Source.Namespace.Equals(NamespaceInfo.Global))
				{
					this.referenceTracker.Add(selectOptionsInstructionNode.Source);
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting select options instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IListLookupInstructionNode lookupInstructionNode)
		{
			try
			{
				var source = lookupInstructionNode.Source;
				var responseVariable = lookupInstructionNode.Variable;
				var resultType = lookupInstructionNode.ResultType;
				var maximumResults = lookupInstructionNode.MaximumResults == null
					? null : this.translateExpression(lookupInstructionNode.MaximumResults);
				// The source's data type is cast to ListTypeDefinition, so a source that is not
				// list-typed ends the visit with InvalidCastException. The item type may not be
				// complex, in which case null is used.
				var listTypeDefinition = ((ListTypeDefinition)source.DataType).ListItemTypeDefinition;
				var typeDefinition = listTypeDefinition as IComplexTypeDefinition;

				var isLocalVariableDeclared = this.tryDeclaringLocalVariable(lookupInstructionNode.Variable, lookupInstructionNode);

				// A source ending on an entity member is re-parsed as a queryable path, and that
				// path, translated as criteria, becomes the lookup's source text.
				var isFunctionCall = this.isFunctionCallExpression(source);

				var primaryReference = isFunctionCall != null ? isFunctionCall : source;

				this.writer.WriteLookup(ProcessIlKeywordProviderService.List, this.buildExpressionString(responseVariable),
										this.translateLookupCriteria(primaryReference, typeDefinition, null), typeDefinition, resultType,
										lookupInstructionNode.SortCriteriaCollection, lookupInstructionNode.CriteriaExpressions,
										isLocalVariableDeclared, maximumResults, lookupInstructionNode.VariableDefinitions,
										this.lookupCriteriaTranslator, lookupInstructionNode.IsSortCriteriaDynamic, this.translateProperty);

				this.referenceTracker.FindReferences(lookupInstructionNode.BuildCriteriaExpressions(this.operatingContext));

				if (lookupInstructionNode.IsSortCriteriaDynamic)
				{
					this.captureSortReferences(lookupInstructionNode.SortCriteriaCollection);
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting list lookup instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(ITestConditionInstructionNode testConditionInstruction)
		{
			try
			{
				// The condition is translated and scanned before the variable is rendered, and the
				// node's index goes to the writer with both texts.
				var booleanExpressionText = this.translateExpression(testConditionInstruction.BooleanExpression);
				this.referenceTracker.FindReferences(testConditionInstruction.BooleanExpression);

				var variableIL = this.buildExpressionString(testConditionInstruction.Variable);

				this.writer.WriteTestCondition(variableIL, booleanExpressionText, testConditionInstruction.Index);
			}
			catch (Exception exception)
			{
				var conditionVariable = ExceptionLogger.Try(() => testConditionInstruction.Variable);
				ExceptionLogger.LogException(exception, "visiting test condition instruction node for condition variable [{0}]", conditionVariable);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IRepeatInstructionNode repeatInstructionNode)
		{
			try
			{
				// ForEach loops declare their loop variable first and iterate over the translated
				// expression; every other loop type becomes a while loop with the expression as
				// its condition.
				if (repeatInstructionNode.LoopType == LoopType.ForEach)
				{
					var loopSource = this.translateExpression(repeatInstructionNode.LoopExpression);
					var isLocalVariableDeclared = this.tryDeclaringLocalVariable(repeatInstructionNode.VariableDefinition, repeatInstructionNode);

					var loopVariable = this.buildExpressionString(repeatInstructionNode.VariableDefinition);
					this.writer.WriteBeginForEachLoop(loopSource, loopVariable);
				}
				else
				{
					var loopSource = this.translateExpression(repeatInstructionNode.LoopExpression);
					this.writer.WriteBeginWhileLoop(loopSource);
				}

				// Both loop kinds share the same debug scope and closer; the block end is written
				// when NodeFinished fires for this node.
				beginDebuggableScope();
				this.scopeEndingActions[repeatInstructionNode] = endDebuggableRepeatLoopLoopScope;
				this.referenceTracker.FindReferences(repeatInstructionNode.LoopExpression);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting repeat instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IShapeCommentInstructionNode shapeCommentInstructionNode)
		{
			try
			{
				this.writer.WriteShapeCommentBlock(Convert.ToString(shapeCommentInstructionNode.ProcessId), Convert.ToString(shapeCommentInstructionNode.Id),
												   shapeCommentInstructionNode.Description);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting shape comment instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IValidationInstructionNode validationInstructionNode)
		{
			try
			{
				// A missing error fix becomes an empty string literal. Conditions are passed as a
				// lazy Select, so they are translated when the writer enumerates them.
				this.writer.WriteValidationCheck(validationInstructionNode.Name, this.translateExpression(validationInstructionNode.ErrorMessage),
												 validationInstructionNode.ErrorFix != null ? this.translateExpression(validationInstructionNode.ErrorFix) : "\"\"",
												 validationInstructionNode.ValidationType,
												 validationInstructionNode.ValidationSeverity,
												 validationInstructionNode.Suppress, validationInstructionNode.IsOverridable,
												 validationInstructionNode.AutoOverride, validationInstructionNode.ConditionExpressions.Select(this.translateExpression));

				this.referenceTracker.FindReferences(validationInstructionNode.ConditionExpressions);
			}
			catch (Exception exception)
			{
				var validationName = ExceptionLogger.Try(() => validationInstructionNode.Name);
				ExceptionLogger.LogException(exception, "visiting validation check instruction node for validation [{0}]", validationName);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IReverseInstructionNode reverseInstructionNode)
		{
			try
			{
				// Each excluded entity is replaced through the operating context and written as a
				// do-not-reverse entry, and these entries come before the reverse statement
				// itself.
				foreach (var excludedEntity in reverseInstructionNode.ExcludedEntities)
				{
					var replacement = excludedEntity.FindReplacementEntity(this.operatingContext);
					this.writer.WriteDoNotReverse(replacement.QualifiedName);
				}

				this.writer.WriteReverse();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting reverse instruction node");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Visit(IRaiseErrorsInstructionNode raiseErrorsInstructionNode)
		{
			try
			{
				this.writer.WriteRaiseValidationErrors();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "visiting raise validation errors node");
				throw;
			}
		}

		/// <summary>
		/// Member definitions are resolved recursively to their root variable, so a path inherits
		/// the root's prefix. Input maps to the inputs prefix, Output to the outputs prefix, and
		/// any other type, InputOutput included, gets no prefix.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static String determineExpressionVariablePrefix(IVariableDefinition variableDefinition)
		{
			if (variableDefinition is IVariableMemberDefinition)
			{
				return determineExpressionVariablePrefix((variableDefinition as IVariableMemberDefinition).RootVariable);
			}

			string prefix = String.Empty;
			switch (variableDefinition.VariableType)
			{
				case VariableType.Input:
					prefix = VariableConstants.InputsPrefix;
					break;
				case VariableType.Output:
					prefix = VariableConstants.OutputsPrefix;
					break;
			}

			return prefix;
		}

		/// <summary>
		/// Renders a lookup with complex criteria: criteria are prepared by ComplexLookupHelper,
		/// page size and page number are optional, and complexLookupCriteriaTranslator renders each
		/// criterion. References come from the types found in the prepared criteria, not from
		/// scanning the criteria or sort expressions.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void writeComplexDataLookup(IDataLookupInstructionNode dataLookupInstruction, String responseVariableIL, String responseTypeDefinition,
											 ResultType resultType, bool createResponseVariable, String maximumResults)
		{
			var criteriaExpressions = ComplexLookupHelper.PrepareComplexLookupCriteria(dataLookupInstruction.CriteriaExpressions.ToList(),
			                                                                           this.operatingContext);

			var pageSizeIL = dataLookupInstruction.PageSize == null ? null : this.translateExpression(dataLookupInstruction.PageSize);
			var pageNumberIL = dataLookupInstruction.PageNumber == null ? null : this.translateExpression(dataLookupInstruction.PageNumber);

			this.writer.WriteComplexDataLookup(responseVariableIL, responseTypeDefinition, dataLookupInstruction.Source, resultType, criteriaExpressions, dataLookupInstruction.SortCriteriaCollection,
			                                   createResponseVariable, maximumResults, pageSizeIL, pageNumberIL, dataLookupInstruction.VariableDefinitions, 
			                                   this.complexLookupCriteriaTranslator, dataLookupInstruction.IsSortCriteriaDynamic, this.translateProperty);

			var referencedTypes = ComplexLookupHelper.FindReferencedTypes(criteriaExpressions);
			this.referenceTracker.AddRange(referencedTypes);
		}

		/// <summary>
		/// Writes a debug block start only when DebugProcess is set. Every caller registers a
		/// closer that calls endDebuggableScope, which checks the same flag.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void beginDebuggableScope()
        {
            if (this.generationFlags.HasFlag(ModelGenerationFlag.DebugProcess))
            {
				this.writer.WriteDebugBeginBlockScope();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void endDebuggableScope()
        {
			if (this.generationFlags.HasFlag(ModelGenerationFlag.DebugProcess))
            {
				this.writer.WriteDebugEndBlockScope();
            }
        }

		/// <summary>
		/// Rewrites each bare property name of the source model in the display text onto the loop
		/// variable. With loop variable opt, "Name + Code" becomes "opt.Name + opt.Code", while
		/// "x.Name" is left alone because a dot precedes the name. List-typed properties are
		/// skipped, and a model that is not a properties provider leaves the text unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string tryExtractingExpressionText(string loopVariable, IComplexTypeDefinition typeDefinition, IExpression displayProperty)
		{
			string expressionText = Convert.ToString(displayProperty);
			var propertiesProviderModelDefinition = typeDefinition.ModelDefinition as IPropertiesProviderModelDefinition;
			if (propertiesProviderModelDefinition != null)
			{
				foreach (var propertyName in propertiesProviderModelDefinition.Properties.SimpleProperties.Where(property => !property.DataType.IsList()).Select(property => property.Name))
				{
					// The lookbehind requires the start of the text or a character that is not a
					// letter, a digit or a dot. The lookahead requires a non-word character or the
					// end, so Name does not match inside NameCode.
					expressionText = Regex.Replace(expressionText, @"(?<=[^a-zA-Z0-9\.]|^)" + propertyName + @"(?=\W|$)", loopVariable + "." + propertyName);
				}
			}

			return expressionText;
		}

        /// <summary>
        /// For a list source, the source list is cast to a list type and rendered as lookup
        /// criteria, via the queryable path when it ends on an entity. For a data source, it
        /// returns the source type's normalized name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private string extractOptionSourceTypeName(ISelectOptionsInstructionNode selectOptionsInstruction)
		{
			if (selectOptionsInstruction.IsListSource)
			{
				var expression = selectOptionsInstruction.SourceList;
				var componentTypeDefinition = ((ListTypeDefinition)expression.DataType).ListItemTypeDefinition as IComplexTypeDefinition;

				var functionCallExpression = this.isFunctionCallExpression(expression);

				var primaryReference = functionCallExpression != null ? functionCallExpression : expression;
				return this.translateLookupCriteria(primaryReference, componentTypeDefinition, null);
			}

			return selectOptionsInstruction.Source.NormalizedName();
		}

		/// <summary>
		/// Both the property name and the dynamic order expression of each criterion are scanned,
		/// since both appear in generated code when sorting is dynamic.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void captureSortReferences(IEnumerable<SortCriteria> sortCriteria)
		{
			foreach (var sortCriterion in sortCriteria)
			{
				this.referenceTracker.FindReferences(sortCriterion.PropertyName);
				this.referenceTracker.FindReferences(sortCriterion.DynamicOrderExpression);
			}
		}

		/// <summary>
		/// Returns the item type's normalized name only when the item type is not built-in, the
		/// destination is a member access, and any part of that access is typed as an entity or
		/// query service. Otherwise it returns null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private String buildListModifierItemQualifier(ITypeDefinition listItemTypeDefinition, IExpression expression)
		{
			string listModifierItemQualifier = null;
			if (!listItemTypeDefinition.IsBuiltIn()) // Extrinsic Property access, e.g. customer.territory.Countries
			{
				var memberAccessExpression = expression as MemberAccessExpression;
				if (memberAccessExpression != null)
				{
					var memberExpressionDecompositionVisitor = new ExpressionDecompositionVisitor();
					memberAccessExpression.Accept(memberExpressionDecompositionVisitor);
					if (memberExpressionDecompositionVisitor.Expressions.Any(_ => _.DataType.Classification.HasAnyFlag(TypeDefinitionClassification.Entity, TypeDefinitionClassification.QueryService)))
					{
						listModifierItemQualifier = listItemTypeDefinition.NormalizedName();
					}
				}
			}

			return listModifierItemQualifier;
		}

		/// <summary>
		/// Returns null unless the expression is a member access whose last owner is an entity. The
		/// owner path is then rebuilt as text, the final member gets a prefix, and the text is
		/// parsed back into an expression against the current variables.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Expression.IExpression isFunctionCallExpression(IExpression memberExpression)
		{
			Expression.IExpression peelDownOfMember = null;
			Expression.MemberAccessExpression memberAccessExpression = memberExpression as MemberAccessExpression;
			if (memberAccessExpression != null && memberAccessExpression.GetLastMemberAccessExpression().Owner.DataType.IsEntity())
			{
				StringBuilder entityExpression = new StringBuilder(Convert.ToString(memberAccessExpression.Owner));
				var member = memberAccessExpression.Member;
				// Nested member accesses are unwound by appending each nested owner. For
				// a.b.Items, the text grows from "a" to "a.b" and the loop stops at the Items
				// identifier.
				while (member is MemberAccessExpression)
				{
					MemberAccessExpression nestedMemberExpression = member as MemberAccessExpression;
					entityExpression.AppendFormat(".{0}", nestedMemberExpression.Owner);
					member = nestedMemberExpression.Member;
				}

				// The final member is prefixed with its originator entity's normalized name,
				// giving for example "a.b.EItems" when Items has an originator normalized to E.
				// Without an originator, or when the member is not an identifier, it gets the
				// Queryable prefix, as in "a.b.QueryableItems".
				var identifierExpression = member as IdentifierExpression;
				if (identifierExpression != null)
				{
					var originatorEntity = TranslationModelManagementService.Current.FindOriginatorEntity(identifierExpression.VariableDefinition,
					                                                                                      this.operatingContext);
					if (originatorEntity != null)
					{
						entityExpression.Append("." + originatorEntity.NormalizedName() + member);
					}
					else
					{
						entityExpression.AppendFormat(".Queryable{0}", Convert.ToString(member));
					}
				}
				else
				{
					entityExpression.AppendFormat(".Queryable{0}", Convert.ToString(member));
				}

				peelDownOfMember = this.parseExpression(Convert.ToString(entityExpression));
			}

			return peelDownOfMember;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Expression.IExpression parseExpression(String expression)
		{
			return Expression.ExpressionParser.Current.Parse(expression, this.variableContext.VariableDefinitions, this.operatingContext);
		}

		/// <summary>
		/// Renders a variable definition as its IL path. Shortcuts are resolved through their full
		/// variable id and rendered recursively. Member paths are rebuilt segment by segment, and
		/// anything else becomes the prefix plus the variable id.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private String buildExpressionString(IVariableDefinition variableDefinition)
		{
			if (variableDefinition != null && variableDefinition.VariableType == VariableType.Shortcut)
			{
				ShortcutVariableDefinition variableShortcut = (ShortcutVariableDefinition)variableDefinition;
				return this.buildExpressionString(this.variableContext.FindVariable(variableShortcut.FullVariableId));
			}

			string prefix = determineExpressionVariablePrefix(variableDefinition);

			var variableMember = variableDefinition as IVariableMemberDefinition;
			if (variableMember != null && variableMember.VariableId.Contains(VariableConstants.Qualifier))
			{
				// For a member id whose segments are order and Customer on an Output root, the
				// result is the outputs prefix, order, the qualifier, any originator entity name,
				// then Customer.
				string[] variableProperties = variableMember.VariableId.Split(VariableConstants.Qualifier);

				StringBuilder builder = new StringBuilder();
				builder.Append(prefix);
				if (variableMember.RootVariable.VariableType == VariableType.Shortcut)
				{
					builder.Append(this.buildExpressionString(variableMember.RootVariable));
				}
				else
				{
					builder.Append(variableProperties[0]);
				}

				IBasicVariableDefinition rootMember = variableMember.RootVariable;
				for (int count = 1; count < variableProperties.Length; count++)
				{
					builder.Append(VariableConstants.Qualifier);
					var member = variableProperties[count];

					// Each segment is looked up by member name on the previous segment's
					// definition. First throws InvalidOperationException when a segment has no
					// matching member.
					var memberIdentifier = rootMember.Members.First(definition => definition.MemberName == member);

					var memberVariable = memberIdentifier as IVariableDefinition;
					if (memberVariable != null)
					{
						var originatorEntity = TranslationModelManagementService.Current.FindOriginatorEntity(memberVariable, this.operatingContext);
						if (originatorEntity != null)
						{
							builder.Append(originatorEntity.NormalizedName());
						}
					}

					// The originator name, when there is one, is placed directly before the
					// segment name with no separator, matching the naming used for created
					// properties.
					builder.Append(member);
					rootMember = memberIdentifier;
				}

				return Convert.ToString(builder);
			}

			return prefix + variableDefinition.VariableId;
		}

		/// <summary>
		/// Renders one simple lookup criterion. Type checks become IsA or IsNotA text over the left
		/// side with entity markers stripped, and with a bare IsA form when the left side is empty.
		/// Other operators are turned into an expression and translated as lookup criteria rooted
		/// at the left side.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string lookupCriteriaTranslator(BooleanExpression booleanExpression, IComplexTypeDefinition typeDefinition, IVariableDefinitionCollection variableDefinitions)
		{
			var booleanExpressionText = String.Empty;
			if (booleanExpression.OperatorType.HasAnyFlag(BooleanOperatorType.IsInstanceOfType, BooleanOperatorType.IsNotInstanceOfType))
			{
				var regex = new Regex(@"Z{3}\w+Z{3}\.?"); //Strip Entity Identifier out from left hand side of expression
				// The pattern matches three Zs, word characters, three Zs and an optional dot. For
				// example, "ZZZOrderZZZ.Item" becomes "Item", giving text of the form "Item IsA
				// T".
				var normalizedLhs = regex.Replace(Convert.ToString(booleanExpression.LeftHandSideExpression), String.Empty);
				var normalizedRhs = booleanExpression.TypeCheckTypeDefinition.FinalQualifiedNameForILOutput(this.operatingContext);

				switch (booleanExpression.OperatorType)
				{
					case BooleanOperatorType.IsInstanceOfType:
						if (normalizedLhs.IsNotEmpty())
						{
							booleanExpressionText = String.Format("{0} {1} {2}", normalizedLhs, ProcessIlKeywordProviderService.IsA, normalizedRhs);
						}
						else
						{
							booleanExpressionText = String.Format("{0} {1}", ProcessIlKeywordProviderService.IsA, normalizedRhs);
						}

						break;

					case BooleanOperatorType.IsNotInstanceOfType:
						if (normalizedLhs.IsNotEmpty())
						{
							booleanExpressionText = String.Format("{0} {1} {2}", normalizedLhs, ProcessIlKeywordProviderService.IsNotA, normalizedRhs);
						}
						else
						{
							booleanExpressionText = String.Format("{0} {1}", ProcessIlKeywordProviderService.IsNotA, normalizedRhs);
						}

						break;
				}
			}
			else
			{
				var expression = booleanExpression.ToExpression(variableDefinitions, this.operatingContext);
				booleanExpressionText = this.translateLookupCriteria(expression, typeDefinition, booleanExpression.LeftHandSideExpression);
			}

			return booleanExpressionText;
		}

		/// <summary>
		/// Translates an expression as lookup criteria, strips entity marker segments, then adjusts
		/// two cases. Case-sensitive Contains on an optional property becomes NullSafeContains.
		/// IsMissing or IsNotMissing on an entity that is not a child-entity property gets the Id
		/// keyword before each closing parenthesis.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string translateLookupCriteria(IExpression expression, IComplexTypeDefinition lookupListType, IExpression rootExpression)
		{
			var translation = this.expressionILTranslator.TranslateLookupCriteria(expression, this.translateProperty,
											  this.variableContext.VariableDefinitions, this.operatingContext,
											  this.processDefinition.Classification, rootExpression);
			if (translation != null)
			{
				var regex = new Regex(@"Z{3}\w+Z{3}\."); //Strip Entity Identifier out
				translation = regex.Replace(translation, String.Empty);

				var binaryOperatorExpression = expression as BinaryOperatorExpression;
				// The else branch below handles everything that is not a case-sensitive binary
				// expression, including case-insensitive binary expressions.
				if (binaryOperatorExpression != null && !binaryOperatorExpression.IsCaseInsensitive)
				{
					if (binaryOperatorExpression.OperatorType == OperatorType.Contains)
					{
						var propertyDefinition = this.getPropertyFromExpression(binaryOperatorExpression.LeftExpression,
						                                                                              lookupListType);

						if (propertyDefinition != null && propertyDefinition.IsOptional)
						{
							// The keyword must be surrounded by whitespace, so "Name Contains x"
							// becomes "Name NullSafeContains x" when written with the keyword
							// values, while a longer word containing the keyword is left
							// unchanged.
							var replaceRegex = new Regex(String.Format(@"\s{0}\s", ProcessIlKeywordProviderService.Contains));
							translation = replaceRegex.Replace(translation,
							                                       String.Format(" {0} ", ProcessIlKeywordProviderService.NullSafeContains));
						}
					}
				}
				else
				{
					var functionCallExpression = expression as FunctionCallExpression;
					if (functionCallExpression != null)
					{
						if (functionCallExpression.Name == ProcessIlKeywordProviderService.IsMissing || functionCallExpression.Name == ProcessIlKeywordProviderService.IsNotMissing)
						{
							if (functionCallExpression.Arguments[0].DataType.IsEntity() &&
								!(this.getPropertyFromExpression(functionCallExpression.Arguments[0], lookupListType) is ChildEntityDefinitionProperty))
							{
								// Every closing parenthesis and the whitespace before it is
								// replaced, not only the last one. With Id keyword K, "IsMissing(
								// Customer )" becomes "IsMissing( CustomerK )".
								var missingRegex = new Regex(@"\s*\)");
								translation = missingRegex.Replace(translation, String.Format("{0} )", ProcessIlKeywordProviderService.Id));
							}
						}
					}
				}
			}

			return translation;
		}

		/// <summary>
		/// Finds the property a criterion refers to. An identifier is matched by name, with markers
		/// stripped, against the lookup type's properties. A member access is matched against the
		/// last owner's properties when that owner is an entity or query service adapter. Any other
		/// case gives null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private EntityDefinitionProperty getPropertyFromExpression(IExpression expression, IComplexTypeDefinition complexTypeDefinition)
		{
			if (expression is IIdentifierExpression)
			{
				var regexIdentifierStripper = new Regex(@"Z{3}\w+Z{3}\.");
				var expressionPropertyName = regexIdentifierStripper.Replace(Convert.ToString(expression), String.Empty);

				var propertiesProviderModelDefinition = complexTypeDefinition.ModelDefinition as IPropertiesProviderModelDefinition;
				if (propertiesProviderModelDefinition != null)
				{
					return propertiesProviderModelDefinition.Properties.FirstOrDefault(property => property.Name == expressionPropertyName);
				}
			}

			if (expression is Expression.MemberAccessExpression)
			{
				var memberExpression = expression as Expression.MemberAccessExpression;
				var complexMemberExpression = memberExpression.GetLastMemberAccessExpression();

				if (complexMemberExpression.Owner.DataType != null &&
					complexMemberExpression.Owner.DataType.Classification.HasAnyFlag(TypeDefinitionClassification.Entity, TypeDefinitionClassification.QueryService))
				{
					var ownerTypeDescriptor = complexMemberExpression.Owner.DataType as TypeDefinitionAdapter;
					if (ownerTypeDescriptor != null)
					{
						var propertiesProviderModelDefinition = ownerTypeDescriptor.ModelDefinition as IPropertiesProviderModelDefinition;

						if (propertiesProviderModelDefinition != null)
						{
							return propertiesProviderModelDefinition.Properties.FirstOrDefault(property => property.Name == Convert.ToString(complexMemberExpression.Member));
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Mirrors lookupCriteriaTranslator for complex lookups, but the left side of a type check
		/// is the criterion's member name instead of the stripped left-hand expression, and other
		/// operators go through buildComplexLookupCriterionText.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string complexLookupCriteriaTranslator(LookupCriterion lookupCriterion, IComplexTypeDefinition complexTypeDefinition, IVariableDefinitionCollection variableDefinitions)
		{
			var booleanExpressionText = String.Empty;

			var booleanExpression = lookupCriterion.CriteriaExpression;
			if (booleanExpression.OperatorType.HasAnyFlag(BooleanOperatorType.IsInstanceOfType, BooleanOperatorType.IsNotInstanceOfType))
			{
				var valuePath = lookupCriterion.MemberName;
				var normalizedRhs = booleanExpression.TypeCheckTypeDefinition.FinalQualifiedNameForILOutput(this.operatingContext);
					
				switch (booleanExpression.OperatorType)
				{
					case BooleanOperatorType.IsInstanceOfType:
						if (valuePath.IsNotEmpty())
						{
							booleanExpressionText = String.Format("{0} {1} {2}", valuePath, ProcessIlKeywordProviderService.IsA, normalizedRhs);
						}
						else
						{
							booleanExpressionText = String.Format("{0} {1}", ProcessIlKeywordProviderService.IsA, normalizedRhs);
						}
						break;

					case BooleanOperatorType.IsNotInstanceOfType:
						if (valuePath.IsNotEmpty())
						{
							booleanExpressionText = String.Format("{0} {1} {2}", valuePath, ProcessIlKeywordProviderService.IsNotA, normalizedRhs);
						}
						else
						{
							booleanExpressionText = String.Format("{0} {1}", ProcessIlKeywordProviderService.IsNotA, normalizedRhs);
						}
						break;
				}
			}
			else
			{
				booleanExpressionText = this.buildComplexLookupCriterionText(variableDefinitions, lookupCriterion, complexTypeDefinition);
			}

			return booleanExpressionText;
		}

		/// <summary>
		/// Applies the same Contains and missing-entity adjustments as translateLookupCriteria to
		/// the complex translation, without stripping entity markers. It then removes the
		/// collection qualifier, which runs even when the translation is null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string buildComplexLookupCriterionText(IVariableDefinitionCollection variableDefinitions, LookupCriterion lookupCriterion, IComplexTypeDefinition complexTypeDefinition)
		{
			var strategyReadyExpression = lookupCriterion.CriteriaExpression.ToExpression(variableDefinitions, this.operatingContext);
			var booleanExpressionText = this.expressionILTranslator.TranslateComplexLookupCriteria(strategyReadyExpression, this.translateProperty,
												 this.variableContext.VariableDefinitions, this.operatingContext,
												 this.processDefinition.Classification, lookupCriterion.CriteriaRootExpression);

			if (booleanExpressionText != null)
			{
				var binaryOperatorExpression = strategyReadyExpression as BinaryOperatorExpression;
                if (binaryOperatorExpression != null && !binaryOperatorExpression.IsCaseInsensitive)
                {
                    if (binaryOperatorExpression.OperatorType == OperatorType.Contains)
                    {
						var propertyDefinition = this.getPropertyFromExpression(binaryOperatorExpression.LeftExpression, complexTypeDefinition);

						if (propertyDefinition != null && propertyDefinition.IsOptional)
						{
							var replaceRegex = new Regex(String.Format(@"\s{0}\s", ProcessIlKeywordProviderService.Contains));
							booleanExpressionText = replaceRegex.Replace(booleanExpressionText,
														   String.Format(" {0} ", ProcessIlKeywordProviderService.NullSafeContains));
						}
					}
				}
				else
				{
					var functionCallExpression = strategyReadyExpression as FunctionCallExpression;
					if (functionCallExpression != null)
					{
						if (functionCallExpression.Name == ProcessIlKeywordProviderService.IsMissing || functionCallExpression.Name == ProcessIlKeywordProviderService.IsNotMissing)
						{
							if (functionCallExpression.Arguments[0].DataType.IsEntity() &&
                                !(this.getPropertyFromExpression(functionCallExpression.Arguments[0], complexTypeDefinition) is ChildEntityDefinitionProperty))
                            {
								var missingRegex = new Regex(@"\s*\)");
								// Here the Id keyword is added with a leading dot, so with keyword
								// K, "IsMissing( Customer )" becomes "IsMissing( Customer.K )".
								booleanExpressionText = missingRegex.Replace(booleanExpressionText, String.Format(".{0} )", ProcessIlKeywordProviderService.Id));
							}
						}
					}
				}
			}

			booleanExpressionText = this.removeQualifierFromExpression(booleanExpressionText, variableDefinitions, lookupCriterion);

			return booleanExpressionText;
		}

		/// <summary>
		/// When the criterion's member is a member access and the text is not empty, the translated
		/// collection path plus a dot is removed from the text, or replaced by the InnerLookup
		/// keyword and a dot when the criterion has an outer criterion. String.Replace affects
		/// every occurrence; with path o.Lines, "o.Lines.Qty &gt; 2" becomes "Qty &gt; 2" at the
		/// top level.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string removeQualifierFromExpression(string booleanExpressionText, IVariableDefinitionCollection variableDefinitions, LookupCriterion lookupCriterion)
		{
			var criteriaMemberAccess = lookupCriterion.CriteriaMember as IMemberAccessComponent;
			if (booleanExpressionText.IsNotEmpty() && criteriaMemberAccess != null) // qualified extrinsic lookup - remove qualifier
			{
				string initialIdentifier = this.determineInitialIdentifier(criteriaMemberAccess, variableDefinitions, lookupCriterion);
				if (initialIdentifier.IsNotEmpty())
				{
					initialIdentifier = String.Format("{0}.", initialIdentifier);

					string replacementText = String.Empty;
					if (lookupCriterion.OuterCriterion != null)
					{
						// we only remove the first portion of expression if it isn't the final decomposed member (the IL lookup argument should remain unqualified).
						replacementText = String.Format("{0}.", ProcessIlKeywordProviderService.InnerLookup);
					}

					booleanExpressionText = booleanExpressionText.Replace(initialIdentifier, replacementText);
				}
			}

			return booleanExpressionText;
		}

		/// <summary>
		/// Builds the collection path text by walking the parent chain outward and prepending each
		/// parent. For a component C with parents P1 and P0, the text grows from "C" to "P1.C" to
		/// "P0.P1.C", or from "P1" to "P0.P1" when C is not the collection's lookup member. The
		/// path is then parsed and translated the same way as the criterion.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string determineInitialIdentifier(Expression.IMemberAccessComponent memberAccessComponent, IVariableDefinitionCollection variableDefinitions, LookupCriterion lookupCriterion)
		{
			StringBuilder fullCriteriaMemberText = new StringBuilder();
			string criteriaIdentifier = this.determineCollectionIdentifier(memberAccessComponent);
			if (criteriaIdentifier.IsNotEmpty())
			{
				fullCriteriaMemberText.Append(criteriaIdentifier);
			}

			Expression.IMemberAccessComponent iterationComponent = memberAccessComponent;
			while (iterationComponent != null && iterationComponent.ParentExpression != null)
			{
				if (fullCriteriaMemberText.Length > 0)
				{
					fullCriteriaMemberText.Insert(0, ".");
				}

				fullCriteriaMemberText.Insert(0, Convert.ToString(iterationComponent.ParentExpression));
				iterationComponent = iterationComponent.ParentExpression as Expression.IMemberAccessComponent;
			}

			var criteriaExpression = Expression.ExpressionParser.Current.Parse(Convert.ToString(fullCriteriaMemberText), variableDefinitions, this.operatingContext);
			return this.expressionILTranslator.TranslateComplexLookupCriteria(criteriaExpression, this.translateProperty,
												 this.variableContext.VariableDefinitions, this.operatingContext,
												 this.processDefinition.Classification, lookupCriterion.CriteriaRootExpression);
		}

		/// <summary>
		/// Returns the component's own text only when its parent is an entity or query service
		/// list, the text equals that list's lookup member name, and its type equals the list item
		/// type. Otherwise it returns an empty string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private String determineCollectionIdentifier(Expression.IMemberAccessComponent memberAccessComponent)
		{
			string criteriaIdentifier = String.Empty;
			if (memberAccessComponent.ParentExpression != null)
			{
				var listTypeDefinition = memberAccessComponent.ParentExpression.DataType as ListTypeDefinition;
				if (listTypeDefinition != null && listTypeDefinition.Classification.HasAnyFlag(TypeDefinitionClassification.Entity, TypeDefinitionClassification.QueryService))
				{
					var criteriaMemberName = Convert.ToString(memberAccessComponent);
					if (criteriaMemberName == listTypeDefinition.LookupMemberName && Object.Equals(memberAccessComponent.DataType, listTypeDefinition.ListItemTypeDefinition))
					{
						criteriaIdentifier = criteriaMemberName;
					}
				}
			}

			return criteriaIdentifier;
		}

		/// <summary>
		/// Only Local variables can be declared; inputs, outputs, members and shortcuts always
		/// return false, so the writer assigns into existing storage.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool tryDeclaringLocalVariable(IVariableDefinition variableDefinition, IInstructionNode parentInstructionNode)
		{
			bool declared = false;
			if (variableDefinition.VariableType == VariableType.Local)
			{
				declared = this.localVariableTracker.DeclareVariable(variableDefinition, parentInstructionNode);
			}

			return declared;
		}

		/// <summary>
		/// Translates with no destination, so no conversion, cast or description text is ever
		/// added.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private String translateExpression(Expression.IExpression expression)
		{
			return this.expressionILTranslator.TranslateExpression(expression, this.translateProperty, this.variableContext.VariableDefinitions,
			                                                       this.operatingContext, this.processDefinition.Classification);
		}

		/// <summary>
		/// Translates the expression, then adapts it to the destination. When the replacement
		/// types' ids differ, built-in convertible destinations get conversion calls, and complex
		/// or list destinations get casts. Members owned by views get view conversions, and
		/// enumeration expressions into text get their Description.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private String translateExpression(Expression.IExpression expression, IVariableDefinition destinationVariable)
		{
			var translatedText = this.expressionILTranslator.TranslateExpression(expression, this.translateProperty,
				this.variableContext.VariableDefinitions, this.operatingContext, this.processDefinition.Classification);

			if (destinationVariable != null)
			{
				var destinationType = destinationVariable.DataType;
				ITypeDefinition originTypeDefinition = expression.DataType.FindReplacementType(this.operatingContext);
				ITypeDefinition destinationTypeDefinition = destinationType.FindReplacementType(this.operatingContext);
				// Dont do the content replacement if the underlying model has updated the property's type to match the expected type but it hasnt gotten updated in the definition property reference yet
				if (destinationType != null && expression.DataType != null && expression.DataType.IsNotInstanceOf<InvalidTypeDefinition>() &&
					!Equals(originTypeDefinition.Id, destinationTypeDefinition.Id))
				{
					// Built-in convertible types take the function-call route. A list destination
					// also counts as built-in here, so the else-if includes lists explicitly to
					// send them to the cast route.
					if (destinationType.IsBuiltIn() && destinationType.IsConvertible())
					{
						translatedText = this.buildTypeConversionFunctionCall(expression, destinationTypeDefinition, originTypeDefinition, translatedText);
					}
					else if (!destinationType.IsBuiltIn() || destinationType.IsList())
					{
						translatedText = this.buildComplexAssignmentCast(destinationType, translatedText, originTypeDefinition, destinationTypeDefinition);
					}
				}


				// The destination may be a type member directly or a variable member wrapping one;
				// either way its owner's classification decides the view handling below.
				var typeDefinitionProperty = destinationVariable as ITypeMemberDefinition;
				if (typeDefinitionProperty == null)
				{
					var variableMemberDefinition = destinationVariable as IVariableMemberDefinition;
					if (variableMemberDefinition != null)
					{
						typeDefinitionProperty = variableMemberDefinition.MemberVariable as ITypeMemberDefinition;
					}
				}

				if (typeDefinitionProperty != null && typeDefinitionProperty.MemberOwner.Classification.HasAnyFlag(TypeDefinitionClassification.View, TypeDefinitionClassification.ViewElement, TypeDefinitionClassification.ViewElementPack))
				{
					translatedText = this.buildViewElementTypeConversionFunctionCall(translatedText, expression, destinationVariable, destinationTypeDefinition, originTypeDefinition);
				}
				else if (destinationVariable.DataType is TextTypeDefinition && expression is IEnumerationExpression) // Special Case For Enumerations of enums - [currentEvent.Status]
				{
					translatedText = string.Format("{0}.{1}", translatedText, ProcessIlKeywordProviderService.Description);
				}
			}
			
			return translatedText;
		}

		/// <summary>
		/// Returns true for any member, direct or wrapped in a variable member, whose owner is an
		/// entity. It does not look at the member's own type, so callers check for lists
		/// themselves.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool isCollectionProperty(IVariableDefinition variableDefinition)
		{
			ITypeMemberDefinition typeDefinitionProperty = variableDefinition as ITypeMemberDefinition;
			if (typeDefinitionProperty == null)
			{
				var variableMemberDefinition = variableDefinition as IVariableMemberDefinition;
				if (variableMemberDefinition != null)
				{
					typeDefinitionProperty = variableMemberDefinition.MemberVariable as ITypeMemberDefinition;
				}
			}

			if (typeDefinitionProperty != null && typeDefinitionProperty.MemberOwner.IsEntity())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Serves as the callback handed to the translator. Values whose type provides enum entries
		/// are rendered with their Description member appended, for example "order.Status" becomes
		/// "order.Status.Description" when written with the keyword value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string translateProperty(IExpression expression)
		{
			var translatedText = this.expressionILTranslator.TranslateExpression(expression, this.translateProperty, this.variableContext.VariableDefinitions,
			                                                                     this.operatingContext, this.processDefinition.Classification);
			if (expression.DataType != null && expression.DataType.IsEnumEntryProvider())
			{
				translatedText = String.Format("{0}.{1}", translatedText, ProcessIlKeywordProviderService.Description);
			}

			return translatedText;
		}

		/// <summary>
		/// List destinations become List.Cast( text, Item ) using the original inner type's name,
		/// while the replacement inner type is the one recorded. Other destinations get a CastTo
		/// prefix only when the types are compatible and convertible; otherwise the text is
		/// returned unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private String buildComplexAssignmentCast(ITypeDefinition destinationType, String translatedText, ITypeDefinition expressionTypeDefinition,
		                                          ITypeDefinition desinationTypeDefinition)
		{
			if (destinationType.IsList())
			{
				var destinationInnerType = destinationType.InnerTypeDefinition.FindReplacementType(this.operatingContext);
				this.referenceTracker.Add(destinationInnerType);
				return String.Format("List.Cast( {0}, {1} ) ", translatedText, destinationType.InnerTypeDefinition.NormalizedName());
			}

			bool isConvertible;
			bool isCompatible =
				TypeDefinitionService.Current.AreDataTypesCompatible(desinationTypeDefinition, expressionTypeDefinition, this.operatingContext,
				                                                     this.processDefinition.Classification, out isConvertible);

			if (isCompatible && isConvertible)
			{
				this.referenceTracker.Add(desinationTypeDefinition);
				return String.Format("<{0} {1}>{2}", ProcessIlKeywordProviderService.CastTo, desinationTypeDefinition.NormalizedName(), translatedText);
			}

			return translatedText;
		}

		/// <summary>
		/// Applies only to identifiers and member accesses that do not end in a function call. A
		/// nullable currency source into a currency destination becomes Convert.ToCurrency(text),
		/// and a currency source into a decimal destination becomes text.RoundedDecimal; every
		/// other pairing returns the text unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private String buildTypeConversionFunctionCall(IExpression expression, ITypeDefinition destinationTypeDefinition, ITypeDefinition originTypeDefinition, String expressionText)
		{
			if (this.isTypeConversionCandidate(expression))
			{
				if (destinationTypeDefinition.InnerTypeDefinition is CurrencyTypeDefinition)
				{
					if (originTypeDefinition.IsNullableWrapper() && originTypeDefinition.InnerTypeDefinition is CurrencyTypeDefinition)
					{
						return String.Format("Convert.ToCurrency({0})", expressionText);
					}
				}
				else if (destinationTypeDefinition.InnerTypeDefinition is DecimalTypeDefinition && originTypeDefinition.InnerTypeDefinition is CurrencyTypeDefinition)
				{
					return String.Format("{0}.RoundedDecimal", expressionText);
				}
			}
			return expressionText;
		}

		/// <summary>
		/// For shortcut or member destinations of text type, a source type that qualifies is
		/// wrapped by tryAppendingProperty, so a view text field receives the source rendered as a
		/// string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private String buildViewElementTypeConversionFunctionCall(String expressionText, IExpression expression, IVariableDefinition destinationVariable, ITypeDefinition destinationTypeDefinition, ITypeDefinition originTypeDefinition)
		{
			if (destinationVariable.VariableType.HasAnyFlag(VariableType.Shortcut, VariableType.Member) && destinationTypeDefinition.IsInstanceOf<TextTypeDefinition>() && originTypeDefinition != null && this.isTypeConversionCandidateFromList(originTypeDefinition, expression))
			{
				expressionText = this.tryAppendingProperty(expressionText, originTypeDefinition);
			}

			return expressionText;
		}

		/// <summary>
		/// Entity, query service and event detail values are rendered through the id-string
		/// conversion, built-in values through the UI-string conversion, and other types are left
		/// unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private String tryAppendingProperty(String expressionText, ITypeDefinition dataType)
		{
			var result = expressionText;

			if (dataType.Classification.HasAnyFlag(TypeDefinitionClassification.Entity, TypeDefinitionClassification.QueryService) || dataType.IsInstanceOf<EventDetailTypeDefinition>())
			{
				result = this.appendIdProperty(expressionText);
			}
			else if (dataType.IsBuiltIn())
			{
				result = this.appendUiStringProperty(expressionText);
			}

			return result;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private String appendIdProperty(String expressionText)
		{
			// Produces text of the form Text.ConvertToIdString( x ) with the keyword values.
			return String.Format("{0}.{1}( {2} )", ProcessIlKeywordProviderService.Text, ProcessIlKeywordProviderService.ConvertToIdString, expressionText);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private String appendUiStringProperty(String expressionText)
		{
			// Produces text of the form Text.ConvertToUiString( x ) with the keyword values.
			return String.Format("{0}.{1}( {2} )", ProcessIlKeywordProviderService.Text, ProcessIlKeywordProviderService.ConvertToUiString, expressionText);
		}

		/// <summary>
		/// Unwraps a nullable type first. Text qualifies unless the expression is a member access
		/// ending in an enum description or enum property call, which already yields text. Entity
		/// and query service types and the listed scalar types also qualify.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool isTypeConversionCandidateFromList(ITypeDefinition destinationTypeDefinition, IExpression expression)
		{
			ITypeDefinition strippedTypeDefinition = destinationTypeDefinition;
			if (destinationTypeDefinition.IsNullableWrapper())
			{
				strippedTypeDefinition = destinationTypeDefinition.InnerTypeDefinition;
			}

			if (strippedTypeDefinition.IsInstanceOf<TextTypeDefinition>())
			{
				var memberExpression = expression as IMemberAccessExpression;
				if (memberExpression != null)
				{
					var functionCallExpression = memberExpression.Member as IFunctionCallExpression;
					if (functionCallExpression != null)
					{
						if (isDescriptionString(functionCallExpression))
						{
							return false;
						}
					}
				}

				return true;
			}

			return strippedTypeDefinition.Classification.HasAnyFlag(TypeDefinitionClassification.Entity, TypeDefinitionClassification.QueryService) ||
					strippedTypeDefinition.IsInstanceOf<SecuredTextTypeDefinition>() ||
					strippedTypeDefinition.IsInstanceOf<CurrencyTypeDefinition>() ||
					strippedTypeDefinition.IsInstanceOf<DateTypeDefinition>() ||
					strippedTypeDefinition.IsInstanceOf<DecimalTypeDefinition>() ||
					strippedTypeDefinition.IsInstanceOf<IntegerTypeDefinition>() ||
					strippedTypeDefinition.IsInstanceOf<TimespanTypeDefinition>() || 
					strippedTypeDefinition.IsInstanceOf<EventDetailTypeDefinition>();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool isDescriptionString(IFunctionCallExpression functionCallExpression)
		{
			return functionCallExpression.Name == ProcessIlKeywordProviderService.GetEnumDescription || functionCallExpression.Name == ProcessIlKeywordProviderService.GetEnumProperty;
		}

		/// <summary>
		/// Identifiers and member accesses that do not end in a function call qualify;
		/// function-call results and other expression kinds are left unconverted.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool isTypeConversionCandidate(IExpression expression)
		{
			if (expression is IIdentifierExpression)
			{
				return true;
			}

			var memberAccessExpression = expression as IMemberAccessExpression;
			if (memberAccessExpression != null && memberAccessExpression.Member.IsNotInstanceOf<IFunctionCallExpression>())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Names that resolve to a variable in the context are rendered as that variable's IL path;
		/// unknown names pass through unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string translateProperty(string expression)
		{
			var convertedPropertyVariable = this.variableContext.FindVariable(expression);
			if (convertedPropertyVariable != null)
			{
				return this.buildExpressionString(convertedPropertyVariable);
			}

			return expression;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private String getCreateExpressionTypeName(Boolean preserveOriginalType, ITypeDefinition typeDefinition)
		{
			if (preserveOriginalType)
			{
				return typeDefinition.IsList()
					? ProcessIlKeywordProviderService.DynamicCreateList
					: ProcessIlKeywordProviderService.DynamicCreateInstance;
			}

			return typeDefinition.NormalizedName();
		}

		/// <summary>
		/// Adds two system-prefixed entries: the base type name, using the inner type for lists,
		/// and an EntityFactory call that creates the list or instance from the translated type
		/// provider. Dictionary.Add throws when the listed properties already used either name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void addDynamicProperties(Dictionary<string, string> properties, ITypeDefinition typeDefinition, IExpression dynamicTypeProvider)
		{
			string typePropertyName = string.Format("{0}{1}", DynamicComplexTypeVariableInitializationStrategy.SystemPropertyPrefix, ProcessIlKeywordProviderService.Type);
			string basePropertyName = string.Format("{0}{1}", DynamicComplexTypeVariableInitializationStrategy.SystemPropertyPrefix, ProcessIlKeywordProviderService.BaseType);

			string baseTypeName = typeDefinition.IsList() ? typeDefinition.InnerTypeDefinition.NormalizedName() : typeDefinition.NormalizedName();
			string dynamicCreateExpression = string.Format("{0}.{1}( {2} )", ProcessIlKeywordProviderService.EntityFactory,
				typeDefinition.IsList() ? ProcessIlKeywordProviderService.CreateList : ProcessIlKeywordProviderService.CreateInstance, this.translateExpression(dynamicTypeProvider));

			properties.Add(basePropertyName, baseTypeName);
			properties.Add(typePropertyName, dynamicCreateExpression);
		}

		/// <summary>
		/// Maps each service model type to a plain or flagged run type depending on the
		/// definition's flag; model types outside the three service kinds throw
		/// NotSupportedException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private RunProcessType getRunProcessTypeFor(IWebServiceProcessDefinition webServiceProcessDefinition)
		{
			switch (webServiceProcessDefinition.ModelType)
			{
				case ModelType.SoapServiceProcess:
					return webServiceProcessDefinition.IsRenravelWebService ? RunProcessType.RenravelServiceProcess : RunProcessType.ServiceProcess;

				case ModelType.GrpcServiceProcess:
					return webServiceProcessDefinition.IsRenravelWebService ? RunProcessType.RenravelGrpcServiceProcess : RunProcessType.GrpcServiceProcess;

				case ModelType.RestServiceProcess:
					return webServiceProcessDefinition.IsRenravelWebService ? RunProcessType.RenravelRestServiceProcess : RunProcessType.RestServiceProcess;

				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Runs the closer registered for the finished node, if any. The entry is not removed after
		/// it runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void handleNodeFinishedEvent(object sender, InstructionNodeEventArgs eventArgs)
		{
			Action closingAction;
			if (this.scopeEndingActions.TryGetValue(eventArgs.InstructionNode, out closingAction))
			{
				closingAction();
			}
		}

        /// <summary>
        /// The debug end marker is written before the block end, so the debug scope stays inside
        /// the block it was opened in; the other three closers write the same two pieces in the
        /// same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void endDebuggableIfScope()
        {
			endDebuggableScope();
			this.writer.WriteEndBlock();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void endDebuggableElseIfScope()
        {
			endDebuggableScope();
			this.writer.WriteEndBlock();
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void debugInstructionEnd()
		{
			endDebuggableScope();
			this.writer.WriteEndBlock();
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void endDebuggableRepeatLoopLoopScope()
		{
			endDebuggableScope();
			this.writer.WriteEndBlock();
		}
		#endregion
	}
}
