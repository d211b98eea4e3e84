/*
 * Adds no members and reuses the base node's behaviour unchanged.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class EventLookupMethodCallNode : Process.Node.EventLookupMethodCallNode
    {
    }
}
