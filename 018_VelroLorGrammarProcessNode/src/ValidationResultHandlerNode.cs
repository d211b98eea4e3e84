/*
 * Builds a validation result handler whose block body is optional.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ValidationResultHandlerNode : AstNodeBase<SourceCodeContext>
    {
        public ValidationResultHandlerBlockBodyNode ValidationResultHandlerBlockBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The body is taken from child 1 only when there are exactly two children. With any
            // other count the property stays null, so readers must check it before use.
            if (treeNode.ChildNodes.Count == 2)
            {
                ValidationResultHandlerBlockBodyNode = (ValidationResultHandlerBlockBodyNode) AddChild("Block Body", treeNode.ChildNodes[1]);
            }

            AsString = "Validation Result Handler";
        }
    }
}
