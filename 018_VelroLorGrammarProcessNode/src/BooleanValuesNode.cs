/*
 * Collects each child of a boolean value list into BooleanValueNodes, keeping the parse order.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class BooleanValuesNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public List<BooleanValueNode> BooleanValueNodes { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The list is created inside Init rather than in a constructor, so it is null until
            // Init runs and is replaced, not appended to, on a later Init.
            BooleanValueNodes = new List<BooleanValueNode>();

            foreach (ParseTreeNode subTreeNode in treeNode.ChildNodes)
            {
                BooleanValueNodes.Add((BooleanValueNode)AddChild("Boolean Value", subTreeNode));
            }

            AsString = "Boolean Values";
        }
    }
}
