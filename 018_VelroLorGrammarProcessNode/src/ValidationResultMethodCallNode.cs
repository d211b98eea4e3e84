/*
 * Reads a validation result method call, storing as the method name the token text found under
 * child 1; no AST children are added.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ValidationResultMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string MethodName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            AsString = "Validation Result Method";
        }
    }
}
