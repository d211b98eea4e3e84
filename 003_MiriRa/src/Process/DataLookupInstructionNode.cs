/*
 * Extends the variable-originating lookup node with a complex-type source and with page number and
 * page size expressions. Accept dispatches to the visitor's overload for this type and logs, then
 * rethrows, any exception.
 */
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using System;


namespace MiriRa.Process
{
	public class DataLookupInstructionNode : VariableOriginatingLookupInstructionNode, IDataLookupInstructionNode
	{
		#region IDataLookupInstructionNode implementation
		public IComplexTypeDefinition Source { get; set; }
		public IExpression PageNumber { get; set; }
		public IExpression PageSize { get; set; }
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
				Renravel.Common.ExceptionLogger.LogException(ex, "processing instruction node [{0}]", this);
				throw;
			}
		}
		#endregion
	}
}
