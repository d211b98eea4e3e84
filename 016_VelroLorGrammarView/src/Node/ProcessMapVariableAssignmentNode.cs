/*
 * Pairs a process map variable name, read from the first child's token, with a qualified name
 * value built from the second child. The assignments node above looks entries up by this
 * VariableName.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ProcessMapVariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public string VariableName { get; set; }

        public QualifiedNameNode QualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            VariableName = treeNode.ChildNodes[0].FindTokenAndGetText();

            QualifiedNameNode = (QualifiedNameNode)AddChild("Variable Value", treeNode.ChildNodes[1]);

            AsString = "Process Map Variable Assignment";
        }
    }
}
