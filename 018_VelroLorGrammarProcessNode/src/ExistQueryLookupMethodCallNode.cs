/*
 * Adds no members of its own, and all parsing comes from ComplexDataLookupMethodCallNode.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExistQueryLookupMethodCallNode : ComplexDataLookupMethodCallNode
    {
    }
}
