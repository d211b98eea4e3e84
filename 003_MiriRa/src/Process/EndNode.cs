using System.Windows;

using Renravel.Common;

namespace MiriRa.Process
{
    /// <summary>
    /// Terminal node: IsEnd is true and it cannot start new connections.
    /// </summary>
    public sealed class EndNode : ProcessNodeBase
    {
		public override Size DefaultSize { get { return NodeSizes.DefaultOblongShapeSize; } }
		// Defect 14438 Lef decision go through startnode,
		// so make Editable false so a new decision will not go to endnode
	    public override bool CanOriginateNewConnections { get { return false; } }
        public override bool IsEnd { get { return true; } }

        public override string FriendlyName
        {
            get { return "End"; }
        }

        /// <summary>
        /// Only this constructor creates connection points; the parameterless one is for
        /// deserialization.
        /// </summary>
        public EndNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        // used for initial deserialization
        public EndNode() { }

        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (System.Exception ex)
            {
                // Logs with the node and rethrows unchanged.
                ex.LogException("processing end node [{0}]", this);
                throw;
            }
        }
    }
}
