/*
 * Marks a complex data lookup call used inside a not-exist query, adding no members.
 */
namespace VelroLor.Grammar.Process.Node
{
    public abstract class NotExistQueryLookupMethodCallNode : ComplexDataLookupMethodCallNode
    {
    }
}
