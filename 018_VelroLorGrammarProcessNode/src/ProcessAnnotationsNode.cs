/*
 * Builds the AST node for a process's annotation list and gives it the label "Process
 * Annotations"; Init adds no child AST nodes.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using Irony.Ast;
    using Irony.Parsing;
    using VelroLor.Grammar.Common.Node;

    public abstract class ProcessAnnotationsNode : AstNodeBase<SourceCodeContext>
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Each parse child's first token text is read in turn, in source order.
            foreach (var node in treeNode.ChildNodes)
            {
                var text = node.FindTokenAndGetText();
            }

            this.AsString = "Process Annotations";
        }
    }
}
