/*
 * Builds a variable declaration from a parse node whose child layout depends on two flags read at
 * the start of Init. A plain declaration has the type at child 0, the name at child 1 and an
 * optional default value at child 2. A change-type declaration moves the type to child 1 and the
 * name to child 2. A change-list-item-type declaration also puts a new item type at child 2 and
 * the name at child 3. Init also marks the variable as an entity reference when its type is not a
 * known type. The remaining flags and names are not set in Init.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class VariableDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedName ParentEntityQualifiedName { get; set; }
        public bool IsAnEntityReference { get; set; }
        public bool IsAChildEntityReference { get; set; }
        public bool IsADerivedChildEntityReference { get; set; }
        public bool IsAChildListReference { get; set; }
        public bool IsReferenceToTheParentEntity { get; set; }
        public bool RequiresEnumSupport { get; set; }
        public bool HasBeenOverridden { get; set; }

        public string VariableName { get; set; }
        public string NewPropertyName { get; set; }

        public DefaultValueAssignmentNode DefaultValueAssignmentNode { get; set; }

        public QualifiedNameNode VariableDataTypeQualifiedNameNode { get; set; }
        public UsesStatement VariableDataTypeUsesStatement { get; set; }

        public bool IsChangeTypeDeclaration { get; set; }
        public bool IsChangeListItemTypeDeclaration { get; set; }
        public QualifiedNameNode NewListItemDataTypeQualifiedNameNode { get; set; }

        public bool IsAParentReferenceForDerivedChild { get; set; }

        public bool IsADerivedChild { get; set; }

        public string CSharpDataType { get; set; }

        public string PropertyName { get; set; }

        public bool IsCloneableDataType { get; set; }
        public string NameOfParentId { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            var nameIndex = 0;

            // Both flags must already be set when Init runs, because they choose which child holds
            // the type; child 0 is then skipped.
            if (IsChangeTypeDeclaration || IsChangeListItemTypeDeclaration)
            {
                nameIndex = 1;
            }

            VariableDataTypeQualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[nameIndex]);

            // A uses statement is recorded only when the type name carries a namespace.
            if (VariableDataTypeQualifiedNameNode.Namespace.IsNotEmpty())
            {
                VariableDataTypeUsesStatement = new UsesStatement
                {
                    QualifiedName = VariableDataTypeQualifiedNameNode.QualifiedName
                };
            }

            // Keyword replacement is applied to the type name before the known-type check; any
            // name the check does not recognise is treated as a reference to another entity.
            if (!RenravelType.IsKnownType(SyntaxReplacer.PerformKeywordReplacements(VariableDataTypeQualifiedNameNode.Name)))
            {
                IsAnEntityReference = true;
            }
            else
            {
                IsAnEntityReference = false;
            }

            if (IsChangeListItemTypeDeclaration)
            {
                NewListItemDataTypeQualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[2]);
                VariableName = treeNode.ChildNodes[3].Token.Text;
            }
            else if(IsChangeTypeDeclaration)
            {
                VariableName = treeNode.ChildNodes[2].Token.Text;
            }
            else
            {
                VariableName = treeNode.ChildNodes[1].Token.Text;
             
                // Only plain declarations can carry a default value, and only when a third child
                // is present.
                if (treeNode.ChildNodes.Count > 2)
                {
                    DefaultValueAssignmentNode = (DefaultValueAssignmentNode)AddChild("Default Value", treeNode.ChildNodes[2]);
                }
            }

            AsString = $"{VariableDataTypeQualifiedNameNode.Name} {VariableName}";
        }
    }
}
