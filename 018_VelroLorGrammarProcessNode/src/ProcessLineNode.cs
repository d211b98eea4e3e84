/*
 * Builds the AST node for one line of a process, pairing a shape comment at parse child 0 with the
 * statement at child 1.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ProcessLineNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Typed as the common base, so the cast accepts any statement node built from child 1. A
        /// caller needs a type check to reach members of a specific statement.
        /// </summary>
        public AstNodeBase<SourceCodeContext> ProcessStatementNode
        {
            get;
            set;
        }

        public ShapeCommentNode ShapeCommentNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            
            // The shape comment must come first; if the children are swapped, the ShapeCommentNode
            // cast fails.
            this.ShapeCommentNode = (ShapeCommentNode)AddChild("Shape Comment", treeNode.ChildNodes[0]);
            ProcessStatementNode = (AstNodeBase<SourceCodeContext>)AddChild("Process Statement", treeNode.ChildNodes[1]);

            this.AsString = "Process Line";
        }
    }
}
