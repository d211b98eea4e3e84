/*
 * Builds the AST node for one option of a make-choice statement, taking the option's value from
 * parse child 1 and its block body from child 3.
 */
namespace VelroLor.Grammar.Process.Node
{
    using Irony.Ast;
    using Irony.Parsing;
    using VelroLor.Grammar.Common.Node;

    public abstract class MakeChoiceOptionNode : AstNodeBase<SourceCodeContext>
    {
        public ParameterValueNode ParameterValueNode { get; set; }

        public BlockBodyNode BlockBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Children 0 and 2 are not read. Each cast throws InvalidCastException if AddChild
            // returns a node of another type.
            ParameterValueNode = (ParameterValueNode)AddChild("Parameter Value", treeNode.ChildNodes[1]);
            BlockBodyNode = (BlockBodyNode)AddChild("Body", treeNode.ChildNodes[3]);

            this.AsString = "Choice Option";
        }
    }
}
