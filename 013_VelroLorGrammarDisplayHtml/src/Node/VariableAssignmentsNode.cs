/*
 * HTML node for variable_assignments, adding nothing to its base class.
 */
namespace VelroLor.Grammar.Display.Html.Node
{
	public class VariableAssignmentsNode : VelroLor.Grammar.Display.Node.VariableAssignmentsNode
	{
	}
}
