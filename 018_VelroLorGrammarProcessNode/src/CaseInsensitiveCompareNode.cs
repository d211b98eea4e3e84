/*
 * Declares the case-insensitive compare node, which adds nothing to the members of
 * TextCompareNode.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class CaseInsensitiveCompareNode : TextCompareNode
    { }
}
