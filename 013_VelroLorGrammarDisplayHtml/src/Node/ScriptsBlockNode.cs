/*
 * HTML node for scripts_block, adding nothing to its base class.
 */
namespace VelroLor.Grammar.Display.Html.Node
{
	public class ScriptsBlockNode : VelroLor.Grammar.Display.Node.ScriptsBlockNode
	{
	}
}
