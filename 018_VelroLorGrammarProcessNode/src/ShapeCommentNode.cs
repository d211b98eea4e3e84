using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a shape comment element.
    /// </summary>
    public abstract class ShapeCommentNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the process id.
        /// </summary>
        public string ProcessId { get; set; }

        /// <summary>
        /// Gets or sets the shape id.
        /// </summary>
        public string ShapeId { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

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
            // Fields are read only when the node has exactly seven children; with any other count
            // Description, ProcessId and ShapeId stay null.
            if (treeNode.ChildNodes.Count == 7)
            {
                // Children 2, 4 and 6 hold the quoted values, with the odd positions taken by
                // keywords or separators; quotes are stripped.
                Description = treeNode.ChildNodes[2].FindTokenAndGetText().RemoveQuotes();
                ProcessId = treeNode.ChildNodes[4].FindTokenAndGetText().RemoveQuotes();
                ShapeId = treeNode.ChildNodes[6].FindTokenAndGetText().RemoveQuotes();
            }

            AsString = "Shape Comment";
        }

        #endregion
    }
}
