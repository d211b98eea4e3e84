/*
 * Reads a property-changes call from fixed child positions: child 2 becomes the entity's qualified
 * name node, and child 3's token text, with quotes removed, becomes PropetyName; children 0 and 1
 * are not read.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class PropertyChangesMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string PropetyName { get; set; }
        public QualifiedNameNode EntityName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            EntityName = AddChild("Entity Name", treeNode.ChildNodes[2]) as QualifiedNameNode;
            PropetyName = treeNode.ChildNodes[3].FindTokenAndGetText().RemoveQuotes();
        }
    }
}
