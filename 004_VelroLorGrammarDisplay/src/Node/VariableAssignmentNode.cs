/*
 * Reads one assignment into the identifier text and the raw value token text, with quotes kept.
 * The block nodes then interpret that text. For Name = "main", AsString becomes Name = "main".
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class VariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public string VariableIdentifier { get; set; }
        public string Value { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            VariableIdentifier = treeNode.ChildNodes[0].FindTokenAndGetText();
            // Index 1 is taken for the value, so the code expects the = token not to appear among
            // the children.
            Value = treeNode.ChildNodes[1].FindTokenAndGetText();
            AsString = $"{VariableIdentifier} = {Value}";
        }
    }
}
