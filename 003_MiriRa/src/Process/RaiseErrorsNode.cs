/*
 * Defines the "Raise Errors" process node, which has no settings of its own: its node text is
 * always its friendly name, and visitors reach it through Accept, which dispatches to the visitor
 * overload for this type.
 */
using System;
using Renravel.Common;
using Mindscape.WpfDiagramming;

namespace MiriRa.Process
{
    public sealed class RaiseErrorsNode : NestableNode
    {
        public override string FriendlyName
        {
            get { return "Raise Errors"; }
        }

        #region Overrides of ProcessNodeBase

        public override string DefaultNodeText
        {
            get { return FriendlyName; }
        }

        #endregion

        /// <summary>
        /// Only this constructor creates connection points; the parameterless one leaves the node
        /// without them.
        /// </summary>
        public RaiseErrorsNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        public RaiseErrorsNode()
        {
        }

        #region Overrides of ProcessNodeBase

        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                // The failure is logged with the node and then rethrown unchanged.
                ExceptionLogger.LogException(ex, "processing raise validation errors node [{0}]", this);
                throw;
            }
        }
        #endregion
    }
}
