/*
 * Builds an entity list call: method text at child 1, a list name parameter at child 2, a second
 * argument at child 3 and a new type name at child 4.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class EntityListMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string MethodName { get; set; }

        public ParameterValueNode ListNameParameterValueNode { get; set; }

        public InitializerValueNode InitializerValueNode { get; set; }

        public GenericListDeclarationNode GenericListDeclarationNode { get; set; }

        public QualifiedNameNode NewTypeQualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            this.ListNameParameterValueNode = (ParameterValueNode)this.AddChild("First Parameter", treeNode.ChildNodes[2]);

            // Child 3 is dispatched on its term name: initializer_value fills
            // InitializerValueNode, generic_list fills GenericListDeclarationNode, and any other
            // term leaves both null without adding a child, so at most one of the two is set.
            switch (treeNode.ChildNodes[3].Term.Name)
            {
                case "initializer_value":
                    this.InitializerValueNode = (InitializerValueNode)this.AddChild("Second Parameter", treeNode.ChildNodes[3]);
                    break;
                case "generic_list":
                    this.GenericListDeclarationNode = (GenericListDeclarationNode)this.AddChild("Second Parameter", treeNode.ChildNodes[3]);
                    break;
            }

            // The type name is read after the switch whichever case matched, so child 4 is always
            // required.
            this.NewTypeQualifiedNameNode = (QualifiedNameNode)this.AddChild("Third Parameter", treeNode.ChildNodes[4]);

            this.AsString = this.MethodName;
        }
    }
}
