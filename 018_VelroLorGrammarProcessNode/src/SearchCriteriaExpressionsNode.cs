using System.Collections.Generic;

using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a logical grammar element
    /// </summary>
    public abstract class SearchCriteriaExpressionsNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the search criteria nodes in this group.
        /// </summary>
        public List<SearchCriteriaExpressionNode> SearchCriteriaExpressionNodes { get; set; }

        /// <summary>
        /// Gets or sets whether or not the node contains compex properties.
        /// </summary>
        public bool ContainsComplexPropertyReference { get; set; }

        /// <summary>
        /// Gets or sets whether or not the node contains an IsA or IsNotA operation.
        /// </summary>
        public bool ContainsIsAOperation { get; set; }

        #endregion


        #region Public Methods

        /// <summary>
        /// Generates the ast node
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="treeNode">The tree node.</param>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // Base initialisation runs first so the node is attached to the parse tree before
            // children are added below.
            base.Init(context, treeNode);

            AsString = "Search Criteria Expressions";

            SearchCriteriaExpressionNodes = new List<SearchCriteriaExpressionNode>();
            foreach (var exp in treeNode.ChildNodes)
            {
                // Each child is built under its own term name and cast to
                // SearchCriteriaExpressionNode, so every child of this term must produce that node
                // type or the cast throws.
                var node = (SearchCriteriaExpressionNode) AddChild(exp.Term.Name, exp);
                // An expression is either a method call or a variable comparison; only the
                // comparison form carries a variable name and an operator to inspect.
                if (node.BooleanMethodCallNode == null)
                {
                    // The flag is sticky: once one expression is complex, later ones are not
                    // checked, so the result is true if any expression is complex.
                    if (node.VariableNameNode != null && !ContainsComplexPropertyReference)
                        ContainsComplexPropertyReference = IsComplexProperty(node.VariableNameNode.FullyQualifiedName);

                    // A substring test, so any operator text containing IsA or IsNotA sets the
                    // flag.
                    if (node.BooleanOperator != null && (node.BooleanOperator.Contains("IsA") || node.BooleanOperator.Contains("IsNotA")))
                        ContainsIsAOperation = true;
                }
                else
                {
                    // Method-call expressions report their own complexity, which is folded into
                    // the same sticky flag.
                    if(!ContainsComplexPropertyReference)
                        ContainsComplexPropertyReference = node.BooleanMethodCallNode.IsComplexProperty;
                }

                SearchCriteriaExpressionNodes.Add(node);
            }

        }

       /// <summary>
        /// Checks if the passed in fully qualified property name is complex or not.
        /// </summary>
        /// <param name="fullyQualifiedPropertyName">Name of the fully qualified property.</param>
        /// <returns>Whether or not the property is complex.</returns>
        internal static bool IsComplexProperty(string fullyQualifiedPropertyName)
        {
            // Dotted names: three or more segments are always complex, for example "A.B.C" splits
            // into 3 parts.
            if (fullyQualifiedPropertyName.Contains("."))
            {
                if ((fullyQualifiedPropertyName.Split('.')).Length > 2)
                    return true;

                // Two segments are complex unless the second is Id, SequenceValue or RawDecimal,
                // so "Order.Id" is simple but "Order.Name" is complex.
                return !fullyQualifiedPropertyName.EndsWith(".Id")
                       && !fullyQualifiedPropertyName.EndsWith(".SequenceValue")
                       && !fullyQualifiedPropertyName.EndsWith(".RawDecimal");
            }

            // An undotted name is complex only when it is exactly "EventRegistration"; any other
            // single name is simple.
            var isEventOrPartyRegistration = false;
            switch (fullyQualifiedPropertyName)
            {
                case "EventRegistration":
                    isEventOrPartyRegistration = true;
                    break;
            }

            return isEventOrPartyRegistration;
        }

        #endregion
    }
}
