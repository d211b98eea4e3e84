/*
 * Builds the AST node for a KeyValues block: it attaches the parse node's child at index 1 as its
 * assignment list and sets its display label.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Language.Node
{
    public abstract class KeyValuesBlockNode : AstNodeBase<SourceCodeContext>
    {
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.VariableAssignmentsNode = this.AddChild("Variable Assignments", treeNode.ChildNodes[1]) as VariableAssignmentsNode;

            this.AsString = "Key Values";
        }
    }
}
