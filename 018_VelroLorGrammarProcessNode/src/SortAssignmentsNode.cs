using System.Collections.Generic;

using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a list of sort assignments
    /// </summary>
    public abstract class SortAssignmentsNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the sort assignment nodes.
        /// </summary>
        public List<SortAssignmentNode> SortAssignmentNodes { get; set; }

        /// <summary>
        /// Gets or sets whether or not the sort assignment nodes contains 1 or more complex properties.
        /// </summary>
        public bool ContainsComplexPropertyReference { get; set; }
        #endregion


        #region Public Methods

        /// <summary>
        /// Generates the ast node
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="treeNode">The tree node.</param>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // Each child becomes one sort assignment; an empty list leaves the flag false.
            base.Init(context, treeNode);

            SortAssignmentNodes = new List<SortAssignmentNode>();
            foreach (var exp in treeNode.ChildNodes)
            {
                var node = (SortAssignmentNode) AddChild("SortAssignment", exp);

                SortAssignmentNodes.Add(node);

                // Sticky flag: true as soon as any sort column is complex, later columns are not
                // checked.
                if (!ContainsComplexPropertyReference)
                    ContainsComplexPropertyReference = IsComplexProperty(node.SortColumnName);
            }

            
        }

        /// <summary>
        /// Checks if the passed in fully qualified property name is complex or not.
        /// </summary>
        /// <param name="fullyQualifiedPropertyName">Name of the fully qualified property.</param>
        /// <returns>Whether or not the property is complex.</returns>
        private static bool IsComplexProperty(string fullyQualifiedPropertyName)
        {
            // Three or more dotted segments are always complex, for example "A.B.C".
            if (fullyQualifiedPropertyName.Contains("."))
            {
                if ((fullyQualifiedPropertyName.Split('.')).Length > 2)
                    return true;

                // Two segments count as simple only when ending in Id, SequenceValue or
                // RawDecimal.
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
