/*
 * Wraps a redo process declaration by attaching child 1 as the process annotations and child 2 as
 * the process body, and skips child 0; either property holds null if the attached node is not of
 * the expected type.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class RedoProcessDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public ProcessAnnotationsNode ProcessAnnotationsNode { get; set; }
        public ProcessBodyNode ProcessBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ProcessAnnotationsNode = AddChild("Process Annotations", treeNode.ChildNodes[1]) as ProcessAnnotationsNode;
            ProcessBodyNode = AddChild("Process Block", treeNode.ChildNodes[2]) as ProcessBodyNode;
            AsString = "Redo Process Declaration";
        }
    }
}
