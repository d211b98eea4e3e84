/*
 * Describes a list change: an item expression, a destination list expression, the kind of action
 * and a named UI parameter. Accept hands the node to the visitor, logging and rethrowing any
 * exception.
 */
using System;
using Renravel.Common;
using MiriRa.Expression;

namespace MiriRa.Process
{
	public class ListManagementInstructionNode : InstructionNodeBase, IListManagementInstructionNode
	{
		#region IListManagementInstructionNode implementation

		public IExpression ListModifierItem { get; set; }
		public IExpression DestinationListVariable { get; set; }
		public ListActionType ListActionType { get; set; }

		public NamedExpression UiParameter { get; set; }
		#endregion

		#region InstructionNode overrides

		public override void Accept(IInstructionNodeVisitor visitor)
		{
			try
			{
				visitor.Visit(this);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing instruction node [{0}]", this);
				throw;
			}
		}
		#endregion
	}
}
