/*
 * Abstract AST node for one declaration that pairs a typed variable with a typed map-to variable.
 * Init reads type and name from parse children 0 and 1 and the map-to type and name from children
 * 3 and 4. Child 2 is never read. A type whose text is exactly "List" is replaced by a generic
 * form built from a child list node.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node
{
    /// <summary>
    /// Represents a Declaration of a Variable.
    /// </summary>
    public abstract class VariableDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public string VariableName { get; set; }

        public string VariableType { get; set; }

        public string ListType { get; set; }

        public GenericListDeclarationNode ListDeclarationNode { get; set; }

        public string MapToVariableName { get; set; }

        public string MapToVariableType { get; set; }

        public string MapToListType { get; set; }

        public GenericListDeclarationNode MapToListDeclarationNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The type must be processed before AsString is built, because a List type is
            // rewritten into its generic form.
            ProcessVariableType(treeNode.ChildNodes[0]);
            VariableName = treeNode.ChildNodes[1].FindTokenAndGetText();
            ProcessMapToVariableType(treeNode.ChildNodes[3]);
            MapToVariableName = treeNode.ChildNodes[4].FindTokenAndGetText();

            // Shows the rewritten type, e.g. type text "List" with list type "Order" and name
            // "orders" gives "List<Order> orders".
            AsString = $"{VariableType} {VariableName}";
        }

        /// <summary>
        /// Processes a Variable Declaration Type.
        /// </summary>
        /// <param name="treeNode">The Parse Tree Node containing the Variable Declaration Type.</param>
        private void ProcessVariableType(ParseTreeNode treeNode)
        {
            VariableType = treeNode.FindTokenAndGetText();

            // The comparison is case-sensitive; for any other type ListDeclarationNode and
            // ListType stay null.
            if (VariableType == "List")
            {
                // The same parse node that supplied the "List" token is added as the child, and it
                // must build a GenericListDeclarationNode or the cast throws.
                ListDeclarationNode = (GenericListDeclarationNode)AddChild("List Type", treeNode);
                ListType = ListDeclarationNode.ListType;
                VariableType = $"List<{ListType}>";
            }
        }

        /// <summary>
        /// Processes a Variable Declaration MapTo Variable Type.
        /// </summary>
        /// <param name="treeNode">The Parse Tree Node containing the MapTo Variable Declaration Type.</param>
        private void ProcessMapToVariableType(ParseTreeNode treeNode)
        {
            MapToVariableType = treeNode.FindTokenAndGetText();

            // Same rule as for the variable type; for a non-List map-to type,
            // MapToListDeclarationNode and MapToListType stay null.
            if (MapToVariableType == "List")
            {
                MapToListDeclarationNode = (GenericListDeclarationNode)AddChild("List Type", treeNode);
                MapToListType = MapToListDeclarationNode.ListType;
                MapToVariableType = $"List<{MapToListType}>";
            }
        }
    }
}
