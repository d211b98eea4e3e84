/*
 * HTML node for display_body, adding nothing to its base class.
 */
namespace VelroLor.Grammar.Display.Html.Node
{
	public class DisplayBodyNode : VelroLor.Grammar.Display.Node.DisplayBodyNode
	{
	}
}
