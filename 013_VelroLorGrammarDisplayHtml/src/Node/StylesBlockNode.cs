/*
 * HTML node for styles_block, adding nothing to its base class.
 */
namespace VelroLor.Grammar.Display.Html.Node
{
	public class StylesBlockNode : VelroLor.Grammar.Display.Node.StylesBlockNode
	{
	}
}
