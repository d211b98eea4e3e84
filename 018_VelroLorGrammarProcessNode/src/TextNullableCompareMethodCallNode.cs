using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a method call expression grammar element
    /// </summary>
    public abstract class TextNullableCompareMethodCallNode : TextCompareNode
    {
    }
}
