/*
 * A process node that loads one event, or an array of events, into a target variable from a source
 * expression, with lookup criteria handled by the base class. Its data type follows ResultType: a
 * list of event details for Array and a single event detail otherwise. The display text is built
 * from the result type, target variable, source and criteria, so it is refreshed whenever the
 * source changes.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
	public sealed class EventLookupNode : VariableOriginatingLookupNode
	{
		public override string FriendlyName => "Event Lookup";

		/// <summary>
		/// Until a target variable is set, the node shows only its friendly name. After that, the
		/// text combines the lowercased result-type name, the variable's friendly name, "events" or
		/// "event", the source and the criteria.
		/// </summary>
		public override string DefaultNodeText => TargetVariable.IsNullOrEmpty()
			? FriendlyName
			: string.Format("Load {0} {1} {2} of {3}{4}", EnumFriendlyNameRetriever.RetrieveFriendlyName(ResultType).ToLower(), ExpressionFriendlyNameRetriever.RetrieveFriendlyName(TargetVariable, false), ResultType == ResultType.Array ? "events" : "event", Source, RetrieveCriteriaValue());

		private IExpression source;

		/// <summary>
		/// A new EventDetailTypeDefinition is created on each access.
		/// </summary>
		public IComplexTypeDefinition SourceTypeDefinition => new EventDetailTypeDefinition();

		public override ITypeDefinition LookupMemberProviderTypeDefinition => SourceTypeDefinition;

		public override ITypeDefinition EffectiveDataType => ResultType == ResultType.Array ? new ListTypeDefinition(new EventDetailTypeDefinition()) : new EventDetailTypeDefinition();

		public IExpression Source
		{
			get => source;
			set
			{
				// Assigning an equal value raises no notification.
				if (Equals(source, value))
					return;
				source = value;

				// DefaultNodeText includes Source, so it is notified as changed as well.
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("Source");
			}
		}

		public EventLookupNode(IProcessDiagramContext diagramContext)
			: base(diagramContext)
		{
			CreateConnectionPoints();
		}

		/// <summary>
		/// Unlike the other constructor, this one creates no connection points and sets no diagram
		/// context.
		/// </summary>
		public EventLookupNode() { }

		public override void Accept(IProcessNodeVisitor processNodeVisitor)
		{
			try
			{
				processNodeVisitor.Visit(this);
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "processing event lookup node [{0}]", this);
				throw;
			}
		}
	}
}
