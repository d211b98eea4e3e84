/*
 * Empty subclass; variable assignment keeps its base behaviour unchanged.
 */
using VelroLor.Grammar.DataTransfer.Node;

namespace VelroLor.Grammar.DataTransfer.CSharp.Node
{
	public class VariableAssignmentNode : DataTransfer.Node.VariableAssignmentNode
	{
	}
}
