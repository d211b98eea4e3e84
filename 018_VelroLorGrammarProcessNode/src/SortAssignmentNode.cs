using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a sort assignment
    /// </summary>
    public abstract class SortAssignmentNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the sort column name.
        /// </summary>
        public string SortColumnName { get; set; }

        /// <summary>
        /// Gets or sets the sort column direction.
        /// </summary>
        public string SortDirection { get; set; }

        /// <summary>
        /// Gets or sets the sort column qualified name node.
        /// </summary>
        public QualifiedNameNode SortColumnQualifiedNameNode { get; set; }
        #endregion


        #region Public Methods

        /// <summary>
        /// Generates the ast node
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="treeNode">The tree node.</param>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // Child 0 must be a qualified name and child 1 a single token holding the direction.
            base.Init(context, treeNode);

            SortColumnQualifiedNameNode = (QualifiedNameNode) AddChild("Sort Column Qualified Name", treeNode.ChildNodes[0]);
            SortColumnName = SortColumnQualifiedNameNode.FullyQualifiedName;
            // Token is read directly, so child 1 must be a terminal; a non-terminal here gives a
            // null token.
            SortDirection = treeNode.ChildNodes[1].Token.Text;
            
            // For example "Order.Date desc".
            AsString = string.Format("{0} {1}", SortColumnName, SortDirection);
        }

        #endregion
    }
}
