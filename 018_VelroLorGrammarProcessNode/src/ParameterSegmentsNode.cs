/*
 * Declares an AST node type for a list of parameter segments, adding no members.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ParameterSegmentsNode : AstNodeBase<SourceCodeContext>
    {
    }
}
