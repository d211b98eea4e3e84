/*
 * Builds a validation test block whose boolean values come from child 1 of the parse node.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ValidationTestBlockNode : AstNodeBase<SourceCodeContext>
    {
        public BooleanValuesNode BooleanValuesNode { get; set; }
        /// <summary>
        /// Init does not set this; the validation check that owns this block assigns it after
        /// building the block.
        /// </summary>
        public string ValidationCheckName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            BooleanValuesNode = (BooleanValuesNode) AddChild("Boolean Values", treeNode.ChildNodes[1]);
            AsString = "Validation Test Block";
        }
    }
}
