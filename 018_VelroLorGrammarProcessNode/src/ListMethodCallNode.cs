using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of a list_method_call in the grammar.
    /// </summary>
    public abstract class ListMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets the string name of the ListMethod being used.
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// Gets the first parameter of the ListMethod (the name of the output variable).
        /// </summary>
        public ParameterValueNode ListNameParameterValueNode { get; set; }

        /// <summary>
        /// Gets the second parameter of the ListMethod when it is a generic list type.
        /// </summary>
        public GenericListDeclarationNode GenericListDeclarationNode { get; set; }

        /// <summary>
        /// Gets the second parameter of the ListMethod (the initializer value). If this field is not
        /// populated and GenericListDeclaration is not populated, the paramter didn't exist.
        /// </summary>
        public InitializerValueNode InitializerValueNode { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The method name and the list name parameter are the second and third children.
            MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            ListNameParameterValueNode = (ParameterValueNode)AddChild("First Parameter", treeNode.ChildNodes[2]);

            // At most one of InitializerValueNode and GenericListDeclarationNode is set; any other
            // term leaves both null.
            switch (treeNode.ChildNodes[3].Term.Name)
            {
                case "initializer_value":
                    InitializerValueNode = (InitializerValueNode)AddChild("Second Parameter", treeNode.ChildNodes[3]);
                    break;
                // Both cases use the child name "Second Parameter" because they fill the same
                // position.
                case "generic_list":
                    GenericListDeclarationNode = (GenericListDeclarationNode)AddChild("Second Parameter", treeNode.ChildNodes[3]);
                    break;
            }

            AsString = MethodName;
        }
    }
}
