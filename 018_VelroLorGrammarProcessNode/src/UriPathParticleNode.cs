using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a path particle in a uri
    /// </summary>
    public abstract class UriPathParticleNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the path particle.
        /// </summary>
        public string PathParticle { get; set; }

        /// <summary>
        /// Gets or sets the uri parameter node.
        /// </summary>
        public UriParameterNode UriParameterNode { get; set; }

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
            // Child 0 is skipped; child 1 is either a parameter or literal text, and exactly one
            // of the two properties is set.
            if (treeNode.ChildNodes[1].Term.Name == "uri_parameter")
                UriParameterNode = (UriParameterNode) AddChild("Uri Parameter", treeNode.ChildNodes[1]);
            else
                PathParticle = treeNode.ChildNodes[1].FindTokenAndGetText();

            AsString = "Uri Path Particle";
        }

        #endregion
    }
}
