using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;


namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a parameter in a uri
    /// </summary>
    public abstract class UriParameterNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the parameter.
        /// </summary>
        public string ParameterName { get; set; }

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

            // The name is the text of the first token found under child 0.
            ParameterName = treeNode.ChildNodes[0].FindTokenAndGetText();
            AsString = "Uri Parameter";
        }

        #endregion
    }
}
