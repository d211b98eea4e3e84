/*
 * HTML node for qualified_name_segments, adding nothing to its base class.
 */
namespace VelroLor.Grammar.Display.Html.Node
{
	public class QualifiedNameSegmentsNode : VelroLor.Grammar.Display.Node.QualifiedNameSegmentsNode
	{
	}
}
