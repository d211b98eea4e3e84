using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a test method call element.
    /// </summary>
    public abstract class TestMethodCallNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the test method name.
        /// </summary>
        public string TestMethod { get; set; }

        /// <summary>
        /// Gets or sets the test variable name.
        /// </summary>
        public string TestVariableName { get; set; }

        /// <summary>
        /// Gets or sets the expression name.
        /// </summary>
        public string ExpressionName { get; set; }
        #endregion


        #region Public Methods

        /// <summary>
        /// Generates the ast node
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="treeNode">The tree node.</param>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // Unlike the add form, the variable comes first here, at child 0, followed by the
            // method and the expression.
            base.Init(context, treeNode);

            // All three parts are stored as plain token text, so no child nodes are created.
            TestVariableName = treeNode.ChildNodes[0].FindTokenAndGetText();
            TestMethod = treeNode.ChildNodes[1].FindTokenAndGetText();
            ExpressionName = treeNode.ChildNodes[2].FindTokenAndGetText();

            AsString = "Test Medthod";
        }

        #endregion
    }
}
