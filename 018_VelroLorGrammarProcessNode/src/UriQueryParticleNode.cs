using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a query particle in a uri
    /// </summary>
    public abstract class UriQueryParticleNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the uri assignment.
        /// </summary>
        public UriAssignmentNode UriAssignmentNode { get; set; }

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

            // Child 0 is skipped, with the assignment at child 1.
            UriAssignmentNode = (UriAssignmentNode) AddChild("Uri Assignment", treeNode.ChildNodes[1]);
            AsString = "Uri Query Particle";
        }

        #endregion
    }
}
