/*
 * Builds the root AST node from a DisplayDefinition parse node, keeping its qualified name and its
 * body as children.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class DisplayDefinitionNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode QualifiedNameNode { get; set; }
        public DisplayBodyNode DisplayBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // The code expects the Display keyword at child index 0, so the name is taken from
            // index 1.
            QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[1]);
            // With four children (keyword, name, body, EndDisplay) the body is at index 2, and
            // with five it is at index 3. Any other count leaves DisplayBodyNode null.
            if(treeNode.ChildNodes.Count == 4)
            {
                DisplayBodyNode = (DisplayBodyNode)AddChild("Display Body", treeNode.ChildNodes[2]);
            }
            else if(treeNode.ChildNodes.Count == 5)
            {
                DisplayBodyNode = (DisplayBodyNode)AddChild("Display Body", treeNode.ChildNodes[3]);
            }
            AsString = "Display Definition";
        }
    }
}
