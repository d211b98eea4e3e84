using System.Collections.Generic;

using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents the query particles of a uri
    /// </summary>
    public abstract class UriQueryParticlesNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the uri particle nodes.
        /// </summary>
        public List<UriQueryParticleNode> UriQueryParticleNodes { get; set; }

        /// <summary>
        /// Gets or sets the query parameter names.
        /// </summary>
        public List<string> QueryParameterNames { get; set; }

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

            UriQueryParticleNodes = new List<UriQueryParticleNode>();
            QueryParameterNames = new List<string>();
            // Every query particle holds one assignment, so each adds exactly one name and
            // duplicates are kept.
            foreach (var exp in treeNode.ChildNodes)
            {
                var node = (UriQueryParticleNode)AddChild("Uri Query Particle", exp);

                UriQueryParticleNodes.Add(node);

                QueryParameterNames.Add(node.UriAssignmentNode.QueryParameterNode.ParameterName);
            }

            AsString = "Uri Query Particles";
        }

        #endregion
    }
}
