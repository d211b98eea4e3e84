/*
 * Adds no members to the grammar's entity declaration node and only places that type in the C#
 * node namespace.
 */
using VelroLor.Grammar.Common.Node;


namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class EntityDeclarationNode
        : Process.Node.EntityDeclarationNode
    {
    }
}
