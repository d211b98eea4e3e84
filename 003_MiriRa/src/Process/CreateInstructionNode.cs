/*
 * Holds the data for a create step: the variable and type definitions, the property assignments,
 * and whether the type comes from a dynamic provider expression. Accept hands the node to the
 * visitor and logs, then rethrows, any failure.
 */
using Renravel.Common;
using MiriRa.Expression;
using System;
using System.Collections.Generic;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
	public class CreateInstructionNode : InstructionNodeBase, ICreateInstructionNode
	{
		#region ICreateInstructionNode implementation

		public IVariableDefinition VariableDefinition { get; set; }
		public ITypeDefinition TypeDefinition { get; set; }
		public IEnumerable<VariableAssignmentItem> Properties
		{
			// The list is created empty on first read, so the getter never returns null, even
			// after null has been assigned.
			get { return properties ?? (properties = new List<VariableAssignmentItem>()); }
			set { properties = value; }
		}

		public bool IsDynamic { get; set; }
		public IExpression DynamicTypeProvider { get; set; }
		#endregion

		#region ICreateInstructionNode overrides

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

		#region Private fields
		IEnumerable<VariableAssignmentItem> properties;
		#endregion
	}
}
