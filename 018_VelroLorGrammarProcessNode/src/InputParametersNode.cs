/*
 * An AST node type for input parameters with no members of its own.
 */
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class InputParametersNode : AstNodeBase<SourceCodeContext>
    {
    }
}
