/*
 * Specialises the query inputs node for C# without adding or overriding anything.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class QueryInputsNode : VelroLor.Grammar.Process.Node.QueryInputsNode
    {
    }
}
