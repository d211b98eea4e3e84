/*
 * Holds the parts of a process declaration (its qualified name, annotations, description comment
 * and body), which ProcessDeclarationNode.Init fills from the parse tree.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ProcessDeclarationNodeBase : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode ProcessQualifiedNameNode { get; set; }

        public ProcessAnnotationsNode ProcessAnnotationsNode { get; set; }

        public ProcessDescriptionCommentNode ProcessDescriptionComment { get; set; }

        public ProcessBodyNode ProcessBodyNode { get; set; }
    }
}
