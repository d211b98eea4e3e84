/*
 * Builds the AST node for one declaration of the form type name MapsTo type name. Both types are
 * kept as child nodes and both names as strings.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class VariableDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            VariableTypeNode = (VariableTypeNode)AddChild("Variable Type", treeNode.ChildNodes[0]);
            VariableName = treeNode.ChildNodes[1].FindTokenAndGetText();
            // Index 2 is the MapsTo keyword and is skipped, and indexes 3 and 4 hold the mapped
            // type and name. For example, int a MapsTo string b gives VariableName a and
            // MapsToVariableName b.
            MapsToVariableTypeNode = (VariableTypeNode)AddChild("Variable Type", treeNode.ChildNodes[3]);
            MapsToVariableName = treeNode.ChildNodes[4].FindTokenAndGetText();

            AsString = "Variable Declaration Node";
        }

        public VariableTypeNode VariableTypeNode { get; set; }
        public string VariableName { get; set; }

        public VariableTypeNode MapsToVariableTypeNode { get; set; }
        public string MapsToVariableName { get; set; }

    }
}
