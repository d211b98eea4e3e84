/*
 * Abstract node for a default value assignment that holds an optional initializer value.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class DefaultValueAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public InitializerValueNode InitializerValueNode { get; set; }

	    #region Overrides of AstNodeBase

	    public override void Init(AstContext context, ParseTreeNode treeNode)
	    {
		    base.Init(context, treeNode);
		    // The initializer is read only when a second child exists. Otherwise
		    // InitializerValueNode stays null and callers must check for that.
		    if (treeNode.ChildNodes.Count > 1)
		    {
			    InitializerValueNode = (InitializerValueNode)AddChild("Initializer Value",
				    treeNode.ChildNodes[1]);
		    }
		    AsString = "Default Value Assignment";
	    }

	    #endregion


    }
}
