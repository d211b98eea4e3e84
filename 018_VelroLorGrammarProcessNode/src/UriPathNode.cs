using System.Collections.Generic;

using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents the path of a uri
    /// </summary>
    public abstract class UriPathNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the path prefix.
        /// </summary>
        public string PathPrefix { get; set; }

        /// <summary>
        /// Gets or sets the uri path.
        /// </summary>
        public UriPathParticlesNode UriPathParticlesNode { get; set; }

        /// <summary>
        /// Gets or sets the path parameter names.
        /// </summary>
        public List<string> PathParameterNames { get; set; }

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

            // Child 0 holds the prefix token; child 1 holds the list of particles.
            PathPrefix = treeNode.ChildNodes[0].FindTokenAndGetText();
            UriPathParticlesNode = (UriPathParticlesNode) AddChild("Uri Path Particles", treeNode.ChildNodes[1]);
            // The same list instance is shared with the particles node, not copied.
            PathParameterNames = UriPathParticlesNode.PathParameterNames;
            AsString = "Uri Path";
        }

        #endregion
    }
}
