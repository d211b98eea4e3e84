/*
 * Adds no members and inherits all behaviour from the View.Node base class.
 */
namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ViewAnnotationsNode : VelroLor.Grammar.View.Node.ViewAnnotationsNode
    {
    }
}
