/*
 * Adds a source expression to the variable-originating lookup node. Accept calls the visitor
 * overload for this type and logs and rethrows whatever it throws.
 */
using Renravel.Common;
using MiriRa.Expression;
using System;

namespace MiriRa.Process
{
	public class ListLookupInstructionNode : VariableOriginatingLookupInstructionNode, IListLookupInstructionNode
	{
		#region IListLookupInstructionNode implementation
		public IExpression Source { get; set; }
		#endregion

		#region VariableOriginatingInstructionNodeBase overrides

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
