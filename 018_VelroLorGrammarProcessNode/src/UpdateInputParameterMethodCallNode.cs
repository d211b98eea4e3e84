using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a method to update an input parameter value
    /// </summary>
    public abstract class UpdateInputParameterMethodCallNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the event qualified name node.
        /// </summary>
        public QualifiedNameNode EventQualifiedNameNode { get; set; }

        /// <summary>
        /// Gets or sets the parameter name value.
        /// </summary>
        public SimpleParameterValueNode ParameterNameSimpleParameterValueNode { get; set; }

        /// <summary>
        /// Gets or sets the parameter value value.
        /// </summary>
        public SimpleParameterValueNode ParameterValueSimpleParameterValueNode { get; set; }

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

            // Children 0 and 1 are skipped; the event name, parameter name and parameter value
            // follow at 2, 3 and 4.
            EventQualifiedNameNode = (QualifiedNameNode) AddChild("Event Qualified Name", treeNode.ChildNodes[2]);
            ParameterNameSimpleParameterValueNode = (SimpleParameterValueNode) AddChild("Parameter Name Simple Parameter Value", treeNode.ChildNodes[3]);
            // Both name and value are full parameter values, so either may be a literal or an
            // expression.
            ParameterValueSimpleParameterValueNode = (SimpleParameterValueNode) AddChild("Parameter Value Simple Parameter Value", treeNode.ChildNodes[4]);
            AsString = "Update Input Parameter Method";
        }

        #endregion
    }
}
