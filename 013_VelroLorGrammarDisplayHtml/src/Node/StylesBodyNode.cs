/*
 * HTML node for styles_body, adding nothing to its base class.
 */
namespace VelroLor.Grammar.Display.Html.Node
{
	public class StylesBodyNode : VelroLor.Grammar.Display.Node.StylesBodyNode
	{
	}
}
