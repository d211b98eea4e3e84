/*
 * Abstract body node that turns each parse child into a ValueAssignmentDeclarationNode and
 * collects them in declaration order.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class DataValuesDeclarationBodyNode : AstNodeBase<SourceCodeContext>
    {
        public List<ValueAssignmentDeclarationNode> ValueAssignmentDeclarationNodes { get; set; }

        protected DataValuesDeclarationBodyNode()
        {
            ValueAssignmentDeclarationNodes = new List<ValueAssignmentDeclarationNode>();
        }

	    #region Overrides of AstNodeBase

	    public override void Init(AstContext context, ParseTreeNode treeNode)
	    {
		    base.Init(context, treeNode);

		    // Every child is cast, so a child that does not build a ValueAssignmentDeclarationNode
		    // throws InvalidCastException. With no children, the list stays empty.
		    foreach (var childNode in treeNode.ChildNodes)
		    {
			    ValueAssignmentDeclarationNodes.Add(
				    (ValueAssignmentDeclarationNode)AddChild("Value Assignment Declaration", childNode));
		    }
		    AsString = "Declaration Body";
	    }

	    #endregion


    }
}
