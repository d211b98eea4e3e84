/*
 * Builds the AST node for one field map entry. Child 0 is the qualified field value name, child 1
 * the display item type kept as plain token text, and child 2 the qualified mapping property name.
 * Both name properties hold QualifiedNameNode instances, not strings.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class FieldMapParameterNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode FullyQualifiedFieldValueName { get; set; }
        public string DisplayItemType { get; set; }
        public QualifiedNameNode MappingPropertyName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            FullyQualifiedFieldValueName = (QualifiedNameNode)AddChild("Fully Qualified Field Value Name", treeNode.ChildNodes[0]);
            DisplayItemType = treeNode.ChildNodes[1].FindTokenAndGetText();
            MappingPropertyName = (QualifiedNameNode)AddChild("Mapping Property Name", treeNode.ChildNodes[2]);

            AsString = "Field Map Parameter";
        }
    }
}
