/*
 * Classifies a boolean method call by its first child and records the method name together with
 * the operand node that form carries. The three compare forms are flagged with IsCompareNode. Text
 * checks on the first token run before the checks on the grammar term name, so the first match
 * decides the branch. Subclasses turn the recorded parts into output through RetreiveIl and
 * GenerateSourceStringValue.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class BooleanMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public abstract string RetreiveIl(SourceCodeContext sourceCodeContext);
        public abstract string GenerateSourceStringValue(SourceCodeContext sourceCodeContext);

        public string BooleanMethodName { get; set; }

        public QualifiedNameNode QualifiedNameNode { get; set; }

        public CaseInsensitiveCompareNode CaseInsensitiveCompareNode { get; set; }
        public TextNullableCompareMethodCallNode TextNullableCompareMethodCallNode { get; set; }
        public NullableCompareMethodCallNode NullableCompareMethodCallNode { get; set; }
        public bool IsCompareNode { get; set; }
        public bool IsComplexProperty { get; set; }
        public string ItemName { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Contains is an ordinal, case-sensitive substring test, so any first token containing
            // "Missing" lands here. In this form the token itself is the method name, and the
            // qualified name follows at child 1.
            if (treeNode.ChildNodes[0].FindTokenAndGetText().Contains("Missing"))
            {
                BooleanMethodName = treeNode.ChildNodes[0].FindTokenAndGetText();
                QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[1]);
            }
            else if (treeNode.ChildNodes[0].FindTokenAndGetText().Contains("Loop"))
            {
                // For a token containing "Loop", the method name comes from child 1 and no
                // qualified name is attached, so QualifiedNameNode stays null.
                BooleanMethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            }
            else if (treeNode.ChildNodes[0].FindTokenAndGetText().Contains("Validation"))
            {
                BooleanMethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
                QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[2]);// Use child after method name
            }
            else if (treeNode.ChildNodes[0].Term.Name == "case_insensitive_compare_call")
            {
                // In the compare branches the method name is a fixed string rather than source
                // text. IsComplexProperty is read from the child node that was just added.
                CaseInsensitiveCompareNode = (CaseInsensitiveCompareNode)AddChild("Case Insensitive Compare", treeNode.ChildNodes[0]);
                IsComplexProperty = CaseInsensitiveCompareNode.IsComplexProperty;
                BooleanMethodName = "CaseInsensitiveCompare";
                IsCompareNode = true;
            }
            else if (treeNode.ChildNodes[0].Term.Name == "text_nullable_compare_method_call")
            {
                TextNullableCompareMethodCallNode = (TextNullableCompareMethodCallNode)AddChild("Text Nullable Compare", treeNode.ChildNodes[0]);
                IsComplexProperty = TextNullableCompareMethodCallNode.IsComplexProperty;
                BooleanMethodName = "TextNullableEquals";
                IsCompareNode = true;
            }
            else if (treeNode.ChildNodes[0].Term.Name == "nullable_compare_method_call")
            {
                NullableCompareMethodCallNode = (NullableCompareMethodCallNode)AddChild("Nullable Compare", treeNode.ChildNodes[0]);
                BooleanMethodName = "PrimitiveNullableEqualsNode";
                IsCompareNode = true;
            }

            // If no branch matches, BooleanMethodName stays null, IsCompareNode stays false and no
            // child is added.
            AsString = "Boolean Method Call";
        }
    }
}
