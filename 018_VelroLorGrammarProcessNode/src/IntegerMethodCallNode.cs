using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of an integer_method_call in the grammar.
    /// </summary>
    public abstract class IntegerMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets or sets the string name of this method call (e.g. ToString, ConvertToIntegerFromString).
        /// </summary>
        public string MethodName { get; set;  }

        /// <summary>
        /// Gets or sets the value of the first parameter if any.
        /// </summary>
        public ParameterValueNode FirstParameterValueNode { get; set; }
        
        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The method name is the second child and the parameter the third; the first child is
            // not read here.
            MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();

            // The parameter is always added, so this rule must always give a third child.
            FirstParameterValueNode = (ParameterValueNode)AddChild("First Parameter", treeNode.ChildNodes[2]);

            AsString = MethodName;
        }
    }
}
