/*
 * Turns a block body in the parse tree into an ordered list of process-line AST nodes, one for
 * each child, in source order.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class BlockBodyNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public List<ProcessLineNode> ProcessLineNodes { get; set; }

        #endregion Public Properties

        /// <summary>
        /// The list is created at construction, so ProcessLineNodes is not null even before Init
        /// runs, and an empty block leaves it empty.
        /// </summary>
        protected BlockBodyNode()
        {
            ProcessLineNodes = new List<ProcessLineNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            foreach (ParseTreeNode subTreeNode in treeNode.ChildNodes)
            {
                ProcessLineNodes.Add((ProcessLineNode)AddChild("Process Line", subTreeNode));
            }

            AsString = "Block Body";
        }
    }
}
