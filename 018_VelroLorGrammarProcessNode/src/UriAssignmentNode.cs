using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a assignment with a uri method
    /// </summary>
    public abstract class UriAssignmentNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

       

        /// <summary>
        /// Gets or sets the variable name.
        /// </summary>
        public string VariableName { get; set; }

        /// <summary>
        /// Gets or sets the query parameter.
        /// </summary>
        public UriParameterNode QueryParameterNode { get; set; }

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

            // Child 0 is the variable token and child 1 the query parameter, so the assigned
            // parameter's name is read from QueryParameterNode.
            VariableName = treeNode.ChildNodes[0].FindTokenAndGetText();
            QueryParameterNode = (UriParameterNode) AddChild("Uri Parameter", treeNode.ChildNodes[1]);
            AsString = "Uri Assignment";
        }

        #endregion
    }
}
