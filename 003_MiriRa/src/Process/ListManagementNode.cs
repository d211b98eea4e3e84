/*
 * Models a diagram node that applies a list action to a list variable. It holds the action type,
 * the expression that modifies the list, and the destination list expression. Each setter ignores
 * an equal value and otherwise raises change notifications for itself and for DefaultNodeText.
 * That caption is built from the action's description text and preposition. As a NestableNode, the
 * node can sit inside a parent.
 */
using System;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;


namespace MiriRa.Process
{
	public sealed class ListManagementNode : NestableNode
	{
		public override string FriendlyName
		{
			get { return "List Management"; }
		}


		public override string DefaultNodeText
		{
			get
			{
				if (DestinationListVariable == null)
					return FriendlyName;

				var allListActionTypeDescriptions = ListActionTypeDescription.ListActionTypeDescriptions;

				// Single throws if the action type has no description entry or has more than one.
				// The verb is the first space-separated word of the description.
				var listActionTypeDescription = allListActionTypeDescriptions.Single(desc => desc.ListActionType == ListActionType);
				var verb = listActionTypeDescription.Description.Split(' ').First();
				var destinationListName = ExpressionFriendlyNameRetriever.RetrieveFriendlyName(DestinationListVariable);

				// Replace puts the destination first. With item B and list A, the caption is
				// "Replace A with B". Other actions read verb, item, preposition, list, for
				// example "Add B to A" when the verb is Add and the preposition is "to".
				if (verb == "Replace")
				{
					var listModifierItemName = ExpressionFriendlyNameRetriever.RetrieveFriendlyName(ListModifierItem);

					return string.Format("{0} {2} with {1}", verb, listModifierItemName, destinationListName);
				}
				else
				{
					var listModifierItemName = ExpressionFriendlyNameRetriever.RetrieveFriendlyName(ListModifierItem);
					var preposition = allListActionTypeDescriptions.Single(desc => desc.ListActionType == ListActionType).Preposition;

					return string.Format("{0} {1} {2} {3}", verb, listModifierItemName, preposition, destinationListName);
				}
			}
		}


		public IExpression ListModifierItem
		{
			get { return m_ListModifierItem; }

			set
			{
				// The static object.Equals treats two nulls as equal and otherwise uses the
				// expression's own Equals. An equal expression therefore raises no notifications.
				if (Equals(m_ListModifierItem, value))
					return;

				m_ListModifierItem = value;

				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("ListModifierItem");
			}
		}
		private IExpression m_ListModifierItem;


		public IExpression DestinationListVariable
		{
			get { return m_DestinationListVariable; }

			set
			{
				if (Equals(m_DestinationListVariable, value))
					return;

				m_DestinationListVariable = value;

				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("DestinationListVariable");
			}
		}
		private IExpression m_DestinationListVariable;


		public ListActionType ListActionType
		{
			get { return m_ListActionType; }

			set
			{
				if (m_ListActionType == value)
					return;

				m_ListActionType = value;

				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("ListActionType");
			}
		}
		private ListActionType m_ListActionType;


		public ListManagementNode(IProcessDiagramContext diagramContext)
			: base(diagramContext)
		{
			CreateConnectionPoints();
		}


		/// <summary>
		/// Unlike the constructor that takes a diagram context, this one creates no connection
		/// points.
		/// </summary>
		public ListManagementNode()
		{

		}


		public override void Accept(IProcessNodeVisitor processNodeVisitor)
		{
			try
			{
				processNodeVisitor.Visit(this);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing list management node [{0}]", this);

				throw;
			}
		}
	}
}
