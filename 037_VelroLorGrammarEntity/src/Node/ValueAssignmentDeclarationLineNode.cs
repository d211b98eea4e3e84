/*
 * Builds one value assignment line in one of two shapes. With exactly two children it reads the
 * token texts of both as a name and value pair. With any other count it looks at the first child's
 * term name and builds either an enumeration entity map or a process map.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class ValueAssignmentDeclarationLineNode : AstNodeBase<SourceCodeContext>
    {
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }

        public ProcessMapNode ProcessMapNode { get; set; }
        public EnumerationEntityMapNode EnumerationEntityMapNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // For two children, both are read as tokens, and AsString becomes, for example, "Color
            // = Red".
            if (treeNode.ChildNodes.Count == 2)
            {
                PropertyName = treeNode.ChildNodes[0].Token.Text;
                PropertyValue = treeNode.ChildNodes[1].Token.Text;

                AsString = $"{PropertyName} = {PropertyValue}";
            }
            else
            {
                // A term name other than the two below leaves both map properties null and
                // AsString not set by this method.
                switch (treeNode.ChildNodes[0].Term.Name)
                {
                    case "enumeration_entity_map":
                        EnumerationEntityMapNode = (EnumerationEntityMapNode)AddChild("Enumeration Entity Map", treeNode.ChildNodes[0]);
                        AsString = "Enumeration Entity Map";
                        break;
                    case "process_map":
                        ProcessMapNode = (ProcessMapNode)AddChild("Process Map", treeNode.ChildNodes[0]);
                        AsString = "Process Map";
                        break;
                }
            }
        }
    }
}
