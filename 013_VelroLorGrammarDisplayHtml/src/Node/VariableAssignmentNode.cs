/*
 * HTML node for variable_assignment, adding nothing to its base class.
 */
namespace VelroLor.Grammar.Display.Html.Node
{
	public class VariableAssignmentNode : VelroLor.Grammar.Display.Node.VariableAssignmentNode
	{
	}
}
