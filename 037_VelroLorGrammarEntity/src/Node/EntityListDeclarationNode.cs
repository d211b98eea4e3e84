/*
 * Reads an entity-list member from its parse node: child 0 becomes the item type's qualified-name
 * AST child, child 1's token text becomes the member name, and a uses statement for the item type
 * is recorded alongside.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    /// <summary>
    /// A list of references to entities kept elsewhere: item type and member name, no body.
    /// </summary>
    public abstract class EntityListDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode ListItemDataTypeNameNode { get; set; }

        public string ListVariableName { get; set; }

        public UsesStatement UsesStatement { get; set; }

        /// <summary>
        /// Resolved from the item type node on each read, so it is only usable after Init has run.
        /// </summary>
        public string FullyQualifiedListType => ListItemDataTypeNameNode.ModelSpecificQualifiedName;

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            ListItemDataTypeNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[0]);
            ListVariableName = treeNode.ChildNodes[1].Token.Text;
            UsesStatement = new UsesStatement { QualifiedName = ListItemDataTypeNameNode.QualifiedName };
            AsString = $"EntityList<{ListItemDataTypeNameNode.Name}> {ListVariableName}";
        }
    }
}
