/*
 * Derives from the view-grammar OrderByNode and adds no members of its own.
 */
namespace VelroLor.Grammar.View.CSharp.Node
{
	public class OrderByNode : VelroLor.Grammar.View.Node.OrderByNode
    {
	}
}
