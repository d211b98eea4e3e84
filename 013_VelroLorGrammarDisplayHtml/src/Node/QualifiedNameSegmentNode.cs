/*
 * HTML node for qualified_name_segment, adding nothing to its base class.
 */
namespace VelroLor.Grammar.Display.Html.Node
{
	public class QualifiedNameSegmentNode : VelroLor.Grammar.Display.Node.QualifiedNameSegmentNode
	{
	}
}
