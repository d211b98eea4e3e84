/*
 * Builds the AST node for an encryption call from the method's text at child 1 and one parameter
 * value at child 2.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class EncryptionMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string Method { get; set; }

        public ParameterValueNode ParameterValueNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.Method = treeNode.ChildNodes[1].FindTokenAndGetText();
            this.ParameterValueNode = (ParameterValueNode)this.AddChild("Parameter Value Node", treeNode.ChildNodes[2]);

            // The display text is a fixed label, so the chosen method can only be read through
            // Method.
            this.AsString = "Encryption Method Call";
        }
    }
}
