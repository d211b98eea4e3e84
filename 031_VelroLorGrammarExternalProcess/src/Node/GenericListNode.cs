/*
 * Builds the AST node for a List type and stores the token text taken from its second parse child
 * as ListType. VariableTypeNode copies ListType into its own VariableType.
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class GenericListNode : AstNodeBase<SourceCodeContext>
    {
        public string ListType { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            ListType = treeNode.ChildNodes[1].FindTokenAndGetText();

            AsString = "Generic List";
        }
    }
}
