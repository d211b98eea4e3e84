/*
 * Describes a request to create a node of a given type from an existing source node. It records
 * whether the request came from a connection point on that node and, if so, from which edge. Each
 * constructor fixes the flag.
 */
using System;
using System.Runtime.CompilerServices;
using Mindscape.WpfDiagramming;

namespace MiriRa.Process
{
    public class CreateNodeRequest
    {
        private Edge sourceEdge;
        private Type nodeType;
        private ProcessNodeBase sourceNode;
        private bool isConnectionPointCreateRequest;

        /// <summary>
        /// Used for creation from a connection point: the edge is recorded and the flag is set to
        /// true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CreateNodeRequest(Type type, Edge edge, ProcessNodeBase node)
        {
            NodeType = type;
            SourceEdge = edge;
            SourceNode = node;
            IsConnectionPointCreateRequest = true;
        }

        /// <summary>
        /// Creation without a connection point: SourceEdge is left at its default value, and the
        /// false flag marks it as not chosen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CreateNodeRequest(Type type, ProcessNodeBase node)
        {
            NodeType = type;
            SourceNode = node;
            IsConnectionPointCreateRequest = false;
        }

        public Edge SourceEdge
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => sourceEdge;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => sourceEdge = value;
        }

        public Type NodeType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => nodeType;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => nodeType = value;
        }

        public ProcessNodeBase SourceNode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => sourceNode;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => sourceNode = value;
        }

        public bool IsConnectionPointCreateRequest
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => isConnectionPointCreateRequest;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => isConnectionPointCreateRequest = value;
        }
    }
}
