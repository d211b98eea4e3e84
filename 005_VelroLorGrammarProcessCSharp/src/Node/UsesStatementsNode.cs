/*
 * Adds no members of its own, so this list node keeps its base class's behavior.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class UsesStatementsNode : Process.Node.UsesStatementsNode
    {
    }
}
