/*
 * Records a save-entities call with its user and entity qualified names from children 2 and 3, and
 * reports the call to state held on ViewProcessDeclarationNode.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class SaveEntitiesMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode UserQualifiedNameNode { get; set; }
        public QualifiedNameNode EntityQualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            UserQualifiedNameNode = AddChild("User", treeNode.ChildNodes[2]) as QualifiedNameNode;
            EntityQualifiedNameNode = AddChild("Entity", treeNode.ChildNodes[3]) as QualifiedNameNode;
            ViewProcessDeclarationNode.ContainsSaveEntitiesMethodCallNode = true;

            // Only the first save-entities call initialised while EventRegistrationUser is null
            // supplies the user; later calls keep that earlier user, so initialisation order
            // decides which one wins.
            if (ViewProcessDeclarationNode.EventRegistrationUser == null)
            {
                ViewProcessDeclarationNode.EventRegistrationUser = UserQualifiedNameNode;
            }

            AsString = "Save Entities";
        }
    }
}
