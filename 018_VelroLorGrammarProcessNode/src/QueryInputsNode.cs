/*
 * Holds the optional query input declarations of a service endpoint. When the parse node has
 * children, the declarations are taken from the second child; otherwise VariableDeclarationsNode
 * stays null, which callers test to see whether any query inputs exist.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public class QueryInputsNode : AstNodeBase<SourceCodeContext>
    {
        public VariableDeclarationsNode VariableDeclarationsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            if (treeNode.ChildNodes.Count > 0)
            {
                VariableDeclarationsNode = AddChild("Query Input Variable Declarations", treeNode.ChildNodes[1]) as VariableDeclarationsNode;
            }

            AsString = "Header Inputs";
        }
    }
}
