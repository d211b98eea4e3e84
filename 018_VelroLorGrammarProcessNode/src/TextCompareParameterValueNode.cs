using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a parameter value of a text compare
    /// </summary>
    public abstract class TextCompareParameterValueNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the qualified name node.
        /// </summary>
        public QualifiedNameNode QualifiedNameNode { get; set; }

        /// <summary>
        /// Gets or sets the type of node.
        /// </summary>
        public TypeOfNode TypeOfNode { get; set; }

        /// <summary>
        /// Gets or sets the text method call node.
        /// </summary>
        public TextMethodCallNode TextMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets the string value of literal if the node is a type of literal.
        /// </summary>
        public string StringValue { get; set; }

        /// <summary>
        /// Gets or sets whether or not the node is a type of literal.
        /// </summary>
        public bool IsLiteral { get; set; }

        #endregion


        #region Public Methods

        /// <summary>
        /// Generates the ast node
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="treeNode">The tree node.</param>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            var termName = treeNode.ChildNodes[0].Term.Name;
            // An unmatched term name is ignored: no exception is thrown and every value property
            // stays unset.
            switch (termName)
            {
                case "literal":
                    // The literal text is kept as the token text, quotes included as tokenised.
                    StringValue = treeNode.ChildNodes[0].FindTokenAndGetText();
                    IsLiteral = true;
                    break;
                case "qualified_name":
                    QualifiedNameNode = (QualifiedNameNode) AddChild("Qualified Name", treeNode.ChildNodes[0]);
                    break;
                case "type_of":
                    TypeOfNode = (TypeOfNode) AddChild("Type Of", treeNode.ChildNodes[0]);
                    break;
                case "text_method_call":
                    TextMethodCallNode = (TextMethodCallNode) AddChild("Text Method Call", treeNode.ChildNodes[0]);
                    break;
            }

            AsString = "Text Compare Parameter Value";
        }

        #endregion
    }
}
