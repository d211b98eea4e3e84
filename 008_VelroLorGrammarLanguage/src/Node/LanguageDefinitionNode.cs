/*
 * Builds the root AST node by taking the qualified name and the body from parse children 1 and 2.
 * These indices follow the order of the LanguageDefinition rule, where the Locale keyword comes
 * first.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Language.Grammar;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Language.Node
{
    public abstract class LanguageDefinitionNode : AstNodeBase<SourceCodeContext>
    {
        public LanguageBodyNode LanguageBodyNode { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.QualifiedNameNode = this.AddChild("Qualified Name", treeNode.ChildNodes[1]) as QualifiedNameNode;
            this.LanguageBodyNode = this.AddChild("Language Body", treeNode.ChildNodes[2]) as LanguageBodyNode;

            this.AsString = "Language Definition";
        }
    }
}
