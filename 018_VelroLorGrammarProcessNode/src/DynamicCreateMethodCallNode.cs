/*
 * Builds the AST node for a dynamic create call. It takes the method text from child 0, the base
 * type's text from child 2, an entity factory call from child 4 and a dynamic properties block
 * from child 5; children 1 and 3 are not read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;


namespace VelroLor.Grammar.Process.Node
{
    public abstract class DynamicCreateMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string DynamicCreateMethod { get; set; }

        public string BaseTypeName { get; set; }

        public EntityFactoryMethodCallNode EntityFactoryMethodCallNode { get; set; }

        public DynamicPropertiesBlockNode DynamicPropertiesBlockNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.DynamicCreateMethod = treeNode.ChildNodes[0].FindTokenAndGetText();
            this.BaseTypeName = treeNode.ChildNodes[2].FindTokenAndGetText();
            // The entity factory node sets its own IsDynamicCreateMethodCall from its child
            // layout; this parent does not set it.
            this.EntityFactoryMethodCallNode = (EntityFactoryMethodCallNode)this.AddChild("Entity Factory Method Call", treeNode.ChildNodes[4]);
            this.DynamicPropertiesBlockNode = (DynamicPropertiesBlockNode)this.AddChild("Dynamic Properties Block", treeNode.ChildNodes[5]);

            this.AsString = "Dynamic Create Method Call";
        }
    }
}
