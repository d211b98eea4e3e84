/*
 * Builds the AST node for a process declaration. It fills the four properties inherited from
 * ProcessDeclarationNodeBase from parse children 1 to 4 and uses the process's qualified name as
 * its display text.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;
    using System.Collections.Generic;

    public abstract class ProcessDeclarationNode : ProcessDeclarationNodeBase
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Child 0 is not read, and all four of the following children are required.
            this.ProcessQualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[1]);
            this.ProcessAnnotationsNode = (ProcessAnnotationsNode)AddChild("Process Annotations", treeNode.ChildNodes[2]);
            this.ProcessDescriptionComment = (ProcessDescriptionCommentNode)AddChild("Process Description", treeNode.ChildNodes[3]);
            this.ProcessBodyNode = (ProcessBodyNode)AddChild("Process Block", treeNode.ChildNodes[4]);

            // Needs ProcessQualifiedNameNode to be set first, because its Name becomes AsString.
            this.AsString = ProcessQualifiedNameNode.Name;
        }

        /// <summary>
        /// Static, so a single list is shared by every declaration node and survives across parses.
        /// Init neither clears nor fills it.
        /// </summary>
        public static List<JoinDataLookupMethodCallNode> JoinDataLookupMethodCallNodes = new List<JoinDataLookupMethodCallNode>();
    }
}
