using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a test add method call element.
    /// </summary>
    public abstract class TestAddMethodCallNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the add method name.
        /// </summary>
        public string TestMethod { get; set; }

        /// <summary>
        /// Gets or sets the test variable name.
        /// </summary>
        public SimpleParameterValueNode TestVariableNameNode { get; set; }

        /// <summary>
        /// Gets or sets the test assertion.
        /// </summary>
        public SimpleParameterValueNode TestAssertionNameNode { get; set; }

        /// <summary>
        /// Gets or sets the boolean value node.
        /// </summary>
        public BooleanValueNode BooleanValueNode { get; set; }
        #endregion


        #region Public Methods

        /// <summary>
        /// Generates the ast node
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="treeNode">The tree node.</param>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // Child 0 is skipped; children 1 to 4 are the method name, variable, assertion and
            // boolean value, in that order.
            base.Init(context, treeNode);

            // The method name is kept as raw token text.
            TestMethod = treeNode.ChildNodes[1].FindTokenAndGetText();
            TestVariableNameNode = (SimpleParameterValueNode) AddChild("Test Variable Name", treeNode.ChildNodes[2]);
            // The assertion is a full parameter value, so it may be a literal, a name or a method
            // call.
            TestAssertionNameNode = (SimpleParameterValueNode) AddChild("Expression Name", treeNode.ChildNodes[3]);
            BooleanValueNode = (BooleanValueNode)AddChild("Boolean Value", treeNode.ChildNodes[4]);

            AsString = "Test Add Medthod";
        }

        #endregion
    }
}
