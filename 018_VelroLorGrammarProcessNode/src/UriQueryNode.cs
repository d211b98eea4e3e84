using System.Collections.Generic;
using System.Linq;

using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents the query of a uri
    /// </summary>
    public abstract class UriQueryNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the uri assignment.
        /// </summary>
        public UriAssignmentNode UriAssignmentNode { get; set; }

        /// <summary>
        /// Gets or sets the uri query particles.
        /// </summary>
        public UriQueryParticlesNode UriQueryParticlesNode { get; set; }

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

            // The list is always created, so an empty query gives an empty list rather than null.
            QueryParameterNames = new List<string>();

            // Child 0 is skipped; child 1 is the first assignment and child 2 the remaining
            // particles.
            if (treeNode.ChildNodes.Any())
            {
                UriAssignmentNode = (UriAssignmentNode) AddChild("Uri UriAssignment", treeNode.ChildNodes[1]);
                // The first assignment's name comes first, followed by the rest in source order.
                QueryParameterNames.Add(UriAssignmentNode.QueryParameterNode.ParameterName);

                UriQueryParticlesNode = (UriQueryParticlesNode) AddChild("Uri Query Particles", treeNode.ChildNodes[2]);
                QueryParameterNames.AddRange(UriQueryParticlesNode.QueryParameterNames);
            }

            AsString = "Uri Query";
        }

        #endregion
    }
}
