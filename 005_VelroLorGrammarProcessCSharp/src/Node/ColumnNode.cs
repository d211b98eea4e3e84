/*
 * Adds no members; all behaviour comes from the inherited ColumnNode.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ColumnNode : global::VelroLor.Grammar.Process.Node.ColumnNode
    {
    }
}
