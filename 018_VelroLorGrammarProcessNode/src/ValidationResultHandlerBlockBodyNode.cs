/*
 * Turns each child of a result-handler body parse node into an AST child, labelled with its
 * grammar term name, and keeps the children in order as the block's lines.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ValidationResultHandlerBlockBodyNode : AstNodeBase<SourceCodeContext>
    {
        public List<AstNodeBase<SourceCodeContext>> BlockLineNodes { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            BlockLineNodes = new List<AstNodeBase<SourceCodeContext>>();

            foreach (var childNode in treeNode.ChildNodes)
            {
                // Each child is cast only to the shared base type, so lines of different node
                // kinds can sit in one list.
                BlockLineNodes.Add((AstNodeBase<SourceCodeContext>) AddChild(childNode.Term.Name, childNode));
            }

            AsString = "Block Body";
        }
    }
}
