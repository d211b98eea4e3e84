/*
 * Declares an AST node type for a parameter segment, with no members of its own.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ParameterSegmentNode : AstNodeBase<SourceCodeContext>
    {
    }
}
