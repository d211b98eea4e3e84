/*
 * Collects the process map entries of a view. Each child of the parse node becomes a
 * ProcessMapNode in source order, and an empty parse node yields an empty list; the cast requires
 * every child to be a process map.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ProcessMapsNode : AstNodeBase<SourceCodeContext>
    {
        public List<ProcessMapNode> ProcessMapNodes { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ProcessMapNodes = new List<ProcessMapNode>();

            foreach(var childNode in treeNode.ChildNodes)
            {
                ProcessMapNodes.Add((ProcessMapNode)AddChild("Process Variable", childNode));
            }

            AsString = "Process Variable Declarations";
        }
    }
}
