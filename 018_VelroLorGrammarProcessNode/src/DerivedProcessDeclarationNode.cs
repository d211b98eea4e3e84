/*
 * Builds the declaration node of a process derived from another. Its own name is at child 1 and
 * the base process name at child 2, then annotations, description and body are at children 3 to 5,
 * filling the properties inherited from ProcessDeclarationNodeBase.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DerivedProcessDeclarationNode : ProcessDeclarationNodeBase
    {
        public QualifiedNameNode BaseProcessQualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.ProcessQualifiedNameNode = (QualifiedNameNode)this.AddChild("Qualified Name", treeNode.ChildNodes[1]);
            this.BaseProcessQualifiedNameNode = (QualifiedNameNode)this.AddChild("Qualified Name", treeNode.ChildNodes[2]);

            this.ProcessAnnotationsNode = (ProcessAnnotationsNode)this.AddChild("ProcessAnnotation Annotations", treeNode.ChildNodes[3]);
            this.ProcessDescriptionComment = (ProcessDescriptionCommentNode)this.AddChild("Process Description", treeNode.ChildNodes[4]);
            this.ProcessBodyNode = (ProcessBodyNode)this.AddChild("Process Block", treeNode.ChildNodes[5]);

            // The display text is the declared process's Name, not the base process name.
            this.AsString = this.ProcessQualifiedNameNode.Name;
        }
    }
}
