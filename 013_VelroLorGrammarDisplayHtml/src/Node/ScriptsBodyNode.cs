/*
 * HTML node for scripts_body, adding nothing to its base class.
 */
namespace VelroLor.Grammar.Display.Html.Node
{
	public class ScriptsBodyNode : VelroLor.Grammar.Display.Node.ScriptsBodyNode
	{
	}
}
