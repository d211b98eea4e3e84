/*
 * Builds the AST node for a variable type, which is either a plain identifier or a List form. It
 * records the type text and whether the type is a list. Subclasses implement the abstract members
 * that classify and convert the type.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class VariableTypeNode : AstNodeBase<SourceCodeContext>
    {

        public abstract bool IsComplexType();
        public abstract string ConvertVariableType();

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Matches the name given to the GenericList nonterminal. For List<int>, VariableType
            // takes the list node's ListType and IsList becomes true; for a plain int, IsList
            // stays false.
            if (treeNode.ChildNodes[0].Term.Name == "generic_list")
            {
                var genericListNode = (GenericListNode)AddChild("Generic List", treeNode.ChildNodes[0]);
                VariableType = genericListNode.ListType;
                IsList = true;
            }
            else
            {
                VariableType = treeNode.ChildNodes[0].FindTokenAndGetText();
            }

            AsString = $"VariableType";
        }

        public string VariableType { get; set; }
        public bool IsList { get; set; }
    }
}
