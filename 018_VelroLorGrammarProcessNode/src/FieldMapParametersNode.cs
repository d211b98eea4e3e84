/*
 * Builds the AST node that holds all field map parameters, turning each parse-tree child, in
 * order, into a FieldMapParameterNode.
 */
using System.Collections.Generic;
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class FieldMapParametersNode : AstNodeBase<SourceCodeContext>
    {
        public List<FieldMapParameterNode> FieldMapParameterNodes { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Allocated before the loop, so a parameter list with no children still gives an empty
            // list rather than null.
            FieldMapParameterNodes = new List<FieldMapParameterNode>();
            foreach (var node in treeNode.ChildNodes)
            {
                FieldMapParameterNodes.Add((FieldMapParameterNode)AddChild("Field Map Parameter", node));         
            }

            AsString = "Field Map Parameters";
        }
    }
}
