/*
 * Builds the AST node for a run of assignments by attaching each parse child in source order and
 * collecting the results in VariableAssignmentNodes.
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.Language.Node
{
    public abstract class VariableAssignmentsNode : AstNodeBase<SourceCodeContext>
    {
        public List<VariableAssignmentNode> VariableAssignmentNodes { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The list is created even when the star rule matched nothing, so readers get an empty
            // list rather than null. A child that is not a VariableAssignmentNode is added as null
            // by the as cast.
            this.VariableAssignmentNodes = new List<VariableAssignmentNode>();

            foreach (var treeNodeChild in treeNode.ChildNodes)
            {
                this.VariableAssignmentNodes.Add(this.AddChild("Variable Assignment", treeNodeChild) as VariableAssignmentNode);
            }
        }
    }
}
