/*
 * Builds an entity factory call in one of two shapes, told apart by the term name of child 1. If
 * child 1 is a qualified name, it supplies the qualifier and child 2 supplies the entity name.
 * Otherwise, child 1 is the create method and child 2 is the entity.
 */
using Irony.Ast;
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class EntityFactoryMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode QualifiedNameNode { get; set; }

        public string EntityName { get; set; }

        public bool IsDynamicCreateMethodCall { get; set; }

        public string CreateMethod { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            if (treeNode.ChildNodes[1].Term.Name == "qualified_name")
            {
                this.QualifiedNameNode = (QualifiedNameNode)this.AddChild("Qualified Name", treeNode.ChildNodes[1]);
                this.EntityName = treeNode.ChildNodes[2].FindTokenAndGetText();
            }
            else
            {
                this.CreateMethod = treeNode.ChildNodes[1].FindTokenAndGetText();

                // In the create method shape, a qualified name at child 2 gives its fully
                // qualified name as EntityName, while any other term gives its first token's text;
                // in both cases the call is flagged as dynamic.
                if (treeNode.ChildNodes[2].Term.Name == "qualified_name")
                {
                    this.QualifiedNameNode = (QualifiedNameNode)this.AddChild("Qualified Name", treeNode.ChildNodes[2]);
                    this.EntityName = this.QualifiedNameNode.FullyQualifiedName;
                }
                else
                {
                    this.EntityName = treeNode.ChildNodes[2].FindTokenAndGetText();
                }

                this.IsDynamicCreateMethodCall = true;
            }

            this.AsString = this.EntityName;
        }
    }
}
