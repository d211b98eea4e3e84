/*
 * Abstract wrapper node whose only parse child, at index 0, becomes its
 * DataValuesDeclarationBodyNode.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class DataValuesDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        #region Overrides of AstNodeBase

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            DataValuesDeclarationBodyNode = (DataValuesDeclarationBodyNode)AddChild("Data Values Declaration Body",
                treeNode.ChildNodes[0]);
            AsString = "Data Values";
        }

        #endregion

        public DataValuesDeclarationBodyNode DataValuesDeclarationBodyNode { get; set; }
    }
}
