/*
 * A comment box on a process diagram holds free text and a to-do flag. It cannot be resized
 * sideways and cannot start or end new connections. Changes to either value raise property-changed
 * notifications so bound views update. Visitors reach the node through Accept, which logs any
 * failure and rethrows it.
 */
using System;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    public class CommentNode : NestableNode
    {
        private string comment;
        private bool isTodo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommentNode(IProcessDiagramContext diagramContext) : base(diagramContext)
        {

        }

        /// <summary>
        /// Connectors attach to the node's top edge, and a new connection point object is built on
        /// every read.
        /// </summary>
        public override IDiagramConnectionPoint DefaultConnectionPoint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new DiagramConnectionPoint(this, Edge.Top);
        }

        public override bool CanResizeHorizontally
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => false;
        }

        public override string FriendlyName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => "Comment";
        }

        /// <summary>
        /// Shows the comment text when there is any, and otherwise the friendly name, so an empty
        /// comment is labelled "Comment".
        /// </summary>
        public override string DefaultNodeText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
	            if (Comment.IsNotEmpty())
	            {
		            return Comment;
	            }

	            return FriendlyName;
            }
        }

        /// <summary>
        /// This flag and the receive flag below are both false, so a comment can neither start nor
        /// end a newly drawn connection.
        /// </summary>
        public override bool CanOriginateNewConnections {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => false;
        }

        public override bool CanReceiveNewConnections {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => false;
        }

        public string Comment
        {
	        [MethodImpl(MethodImplOptions.NoInlining)]
            get => comment;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
	            // Ordinal comparison treats a change of letter case as a real change. An identical
	            // value returns early and raises no notifications.
	            if (string.Equals(comment, value, StringComparison.Ordinal))
	            {
		            return;
	            }

	            comment = value;
                // DefaultNodeText is derived from Comment, so its change is raised first to
                // refresh the displayed label as well.
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(Comment));
            }
        }

        public bool IsTodo
        {
	        [MethodImpl(MethodImplOptions.NoInlining)]
            get => isTodo;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
	            // Same early return as Comment: setting the current value raises nothing.
	            if (isTodo == value)
	            {
		            return;
	            }

	            isTodo = value;
                OnPropertyChanged(nameof(IsTodo));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            // Double dispatch runs the visitor's CommentNode overload. Any failure is logged with
            // this node's description and rethrown with a bare throw, so the original stack trace
            // is kept.
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception exception)
            {
	            ExceptionLogger.LogException(exception, $"processing [{this}]");
                throw;
            }
        }
    }
}
