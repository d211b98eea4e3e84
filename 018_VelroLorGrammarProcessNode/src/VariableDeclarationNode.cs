/*
 * Builds a variable declaration from a parse node whose child 0 holds the type and child 1 the
 * name. The type token is mapped to a target type name, and the list and nullable flags are set
 * along the way. List and entity types build a child node from child 0 and take their element or
 * data type from it. The final type name, after two replacement passes, becomes the display
 * string.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class VariableDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public string VariableType { get; set; }
        public string ListType { get; set; }
        public bool IsList { get; set; }
        public QualifiedNameNode VariableNameNode { get; set; }
        public GenericListDeclarationNode ListDeclarationNode { get; set; }
        public EntityDeclarationNode EntityDeclarationNode { get; set; }
        public bool IsNullableType { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ProcessVariableType(treeNode);

            VariableNameNode = (QualifiedNameNode) AddChild("Variable Name", treeNode.ChildNodes[1]);
            AsString = VariableType;
        }

        private void ProcessVariableType(ParseTreeNode treeNode)
        {
            VariableType = treeNode.ChildNodes[0].FindTokenAndGetText();
            // Nullable is the default, so the entity cases and any type not named in the switch
            // are treated as nullable.
            IsNullableType = true;

            switch (VariableType)
            {
                // Date? becomes NullableDate and Date becomes DateTime. The decimal cases keep
                // their names and only set the flag.
                case ("Date?"):
                    VariableType = "NullableDate";
                    IsNullableType = true;
                    break;
                case ("Date"):
                    VariableType = "DateTime";
                    IsNullableType = false;
                    break;
                case ("Decimal"):
                    VariableType = "Decimal";
                    IsNullableType = false;
                    break;
                case ("Decimal?"):
                    VariableType = "Decimal?";
                    IsNullableType = true;
                    break;
                // Child 0 is rebuilt as a generic list node. If it reports ListType X, the type
                // becomes List<X>, and nullability is taken from that node.
                case ("List"):
                    ListDeclarationNode = (GenericListDeclarationNode) AddChild("List Type", treeNode.ChildNodes[0]);
                    IsList = true;
                    IsNullableType = ListDeclarationNode.IsNullableType;
                    ListType = ListDeclarationNode.ListType;
                    VariableType = string.Format("List<{0}>", ListType);
                    break;
                // Both entity-list spellings share this branch and leave IsNullableType at its
                // default of true.
                case ("UiEntityList"):
                case ("EntityList"):
                    EntityDeclarationNode = (EntityDeclarationNode) AddChild("Entity List Type", treeNode.ChildNodes[0]);
                    IsList = true;
                    ListType = EntityDeclarationNode.DataType;
                    VariableType = string.Format("List<{0}>", ListType);
                    break;
                // Here the entity node's data type is used as the type itself, with no list
                // wrapping.
                case ("UiEntity"):
                case ("Entity"):
                    EntityDeclarationNode = (EntityDeclarationNode) AddChild("Entity Type", treeNode.ChildNodes[0]);
                    VariableType = EntityDeclarationNode.DataType;
                    break;
                case ("Integer"):
                    VariableType = "int";
                    IsNullableType = false;
                    break;
                case ("Integer?"):
                    IsNullableType = true;
                    VariableType = "int?";
                    break;
                case ("Text"):
                    IsNullableType = true;
                    VariableType = "string";
                    break;
            }

            // Both replacement passes run on every result, including names the switch left
            // untouched, and keyword replacement runs first.
            VariableType = SyntaxReplacer.PerformKeywordReplacements(VariableType);

            VariableType = SyntaxReplacer.PerformNullableIndicatorReplacements(VariableType);
        }
    }
}
