/*
 * Builds a view element body from three fixed children: uses statements, process maps and a block
 * body. It lifts the block body's security flag and dependencies up to this node.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewElementBodyNode : AstNodeBase<SourceCodeContext>
    {
        public UsesStatementsNode UsesStatementsNode { get; set; }

        public ProcessMapsNode ProcessMapsNode { get; set; }

        public ViewBlockBodyNode ViewBlockBodyNode { get; set; }

        public List<string> Dependencies { get; set; }
        /// <summary>
        /// Init does not set this flag; the enclosing element declaration assigns it after building
        /// this body.
        /// </summary>
        public bool IsDerived { get; set; }
        public bool ContainsSecureItems { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            UsesStatementsNode = (UsesStatementsNode)AddChild("Uses Statements", treeNode.ChildNodes[0]);
            ProcessMapsNode = (ProcessMapsNode)AddChild("Process Variable Declarations", treeNode.ChildNodes[1]);
            ViewBlockBodyNode = (ViewBlockBodyNode)AddChild("Block Body", treeNode.ChildNodes[2]);
            ContainsSecureItems = ViewBlockBodyNode.ContainsSecureItems;
            // This is the same list object as the block body's Dependencies, so a change made
            // through either one is seen by both.
            Dependencies = ViewBlockBodyNode.Dependencies;


            AsString = "View Element Body";
        }
    }
}
