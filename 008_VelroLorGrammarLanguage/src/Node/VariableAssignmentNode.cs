/*
 * Builds the AST node for one assignment. It stores the token text of its first two parse children
 * and a display string such as Locale = "en".
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Language.Node
{
    public abstract class VariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public string VariableIdentifier { get; set; }
        public string Value { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.VariableIdentifier = treeNode.ChildNodes[0].FindTokenAndGetText();
            // The raw token text is kept, so a string literal keeps its quotes, and
            // LanguageBodyNode compares against the quoted text.
            this.Value = treeNode.ChildNodes[1].FindTokenAndGetText();

            this.AsString = $"{this.VariableIdentifier} = {this.Value}";
        }
    }
}
