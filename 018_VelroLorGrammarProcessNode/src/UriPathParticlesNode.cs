using System.Collections.Generic;

using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents the path particles of a uri
    /// </summary>
    public abstract class UriPathParticlesNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the path particle nodes.
        /// </summary>
        public List<UriPathParticleNode> UriPathParticleNodes { get; set; }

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

            UriPathParticleNodes = new List<UriPathParticleNode>();
            PathParameterNames = new List<string>();
            // Particles are kept in source order, and parameter names are collected in that same
            // order.
            foreach (var exp in treeNode.ChildNodes)
            {
                var node = (UriPathParticleNode)AddChild("Uri Path Particle", exp);

                UriPathParticleNodes.Add(node);

                // Only parameter particles add a name; literal path text adds nothing.
                if (node.UriParameterNode != null)
                    PathParameterNames.Add(node.UriParameterNode.ParameterName);
            }

            AsString = "Uri Path Particles";
        }

        #endregion
    }
}
