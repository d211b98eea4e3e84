using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a text compare grammar element
    /// </summary>
    public abstract class TextCompareNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the first input string.
        /// </summary>
        public TextCompareParameterValueNode FirstParameterString { get; set; }

        /// <summary>
        /// Gets or sets the second input string.
        /// </summary>
        public TextCompareParameterValueNode SecondParameterString { get; set; }

        /// <summary>
        /// Gets or sets the text compare operation.
        /// </summary>
        public string TextCompareOperation { get; set; }

        /// <summary>
        /// Gets or sets the name of the item if this compare is a member of a sql select statement.
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// Gets or sets whether or not the expression represents an "A" operation.
        /// </summary>
        public bool IsACompare { get; set; }

        /// <summary>
        /// Gets or sets whether or not the left expression qualified name node is a complex property.
        /// </summary>
        public bool IsComplexProperty { get; set; }

        #endregion


        #region Public Methods

        /// <summary>
        /// Retrieves the IL Code.
        /// </summary>
        public abstract string RetreiveIl(SourceCodeContext sourceCodeContext);

        /// <summary>
        /// Returns the fully qualified quick string value for this element.
        /// </summary>
        /// <returns>The Quickstring.</returns>
        public abstract string GenerateSourceStringValue(SourceCodeContext sourceCodeContext);

        /// <summary>
        /// Generates the ast node
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="treeNode">The tree node.</param>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // Child 0 is skipped; child 1 is the operation and children 2 and 3 are the two
            // operands.
            base.Init(context, treeNode);

            TextCompareOperation = treeNode.ChildNodes[1].FindTokenAndGetText();
            // Both operands are TextCompareParameterValueNode, so each may be a literal, a name, a
            // typeof or a text method call.
            FirstParameterString = (TextCompareParameterValueNode) AddChild("First Parameter String", treeNode.ChildNodes[2]);
            SecondParameterString = (TextCompareParameterValueNode) AddChild("Second Parameter String", treeNode.ChildNodes[3]);

            // Only the first operand is checked, and only when it is a qualified name; literals
            // and method calls never count as complex.
            IsComplexProperty = FirstParameterString.QualifiedNameNode != null
                                  && IsPropertyComplex(FirstParameterString.QualifiedNameNode.FullyQualifiedName);

            AsString = "Text Compare";
        }

        /// <summary>
        /// Returns true if the property is complex (i.e., more than one layer, does not end with id, sequence or rawdecimal.
        /// </summary>
        /// <param name="fullyQualifiedPropertyName">The property name.</param>
        /// <returns>Whether or not the property is complex.</returns>
        private static bool IsPropertyComplex(string fullyQualifiedPropertyName)
        {
            // Three or more dotted segments are always complex, for example "A.B.C".
            if (fullyQualifiedPropertyName.Contains("."))
            {
                if ((fullyQualifiedPropertyName.Split('.')).Length > 2)
                    return true;

                // Two segments count as simple only when ending in Id, SequenceValue or
                // RawDecimal, so "Order.Name" is complex.
                return !fullyQualifiedPropertyName.EndsWith(".Id")
                       && !fullyQualifiedPropertyName.EndsWith(".SequenceValue")
                       && !fullyQualifiedPropertyName.EndsWith(".RawDecimal");
            }

            // An undotted name is complex only when it is exactly "EventRegistration".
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
