/*
 * Builds a process diagram step by step. Each AppendNode call creates a node of the requested type
 * through a node factory, places it below the lowest existing node, lets the caller adjust it,
 * adds it to the model and can connect it to that earlier node. Calls return the builder so they
 * can be chained. The factory and model come from the service factory at construction, and
 * assigning a model through the property also refreshes its context's input and output variables.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Renravel.Common;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Common.Attribute;
using MiriRa.Common;
using Mindscape.WpfDiagramming;

namespace MiriRa.Process
{
    [UsedImplicitly]
    public class ProcessDiagramModelBuilder : IProcessDiagramModelBuilder
    {
        private IProcessDiagramModel _ProcessDiagramModel;
        private readonly IProcessNodeFactory _ProcessNodeFactory;

        public IProcessDiagramModel ProcessDiagramModel {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _ProcessDiagramModel;
            [MethodImpl(MethodImplOptions.NoInlining)] set {
                _ProcessDiagramModel = value;
                _ProcessDiagramModel.DiagramContext.RefreshInputOutputVariables();
            }
        }

        /// <summary>
        /// Gets the last process node in the diagram
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ProcessNodeBase getLastProcessNode() {
            // The node with the greatest top Y is treated as the last one; OrderBy is stable, so
            // among equal Y values the one enumerated last wins. Returns null when the model holds
            // no ProcessNodeBase nodes.
            return ProcessDiagramModel.Nodes
                .OfType<ProcessNodeBase>()
                .OrderBy(processNode => processNode.Bounds.Y)
                .LastOrDefault();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessDiagramModelBuilder() {
            _ProcessNodeFactory = ServiceFactory.Current.Create<IProcessNodeFactory>();
            // The field is written directly, so unlike the property setter this does not refresh
            // the context's input and output variables.
            _ProcessDiagramModel = ServiceFactory.Current.Create<IProcessDiagramModel>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IProcessDiagramModelBuilder AppendNode<TNode>(bool connectToPrevious = true, string description = null,
            Action<TNode> configurationAction = null)
            where TNode : ProcessNodeBase, IProcessNode {
            try {
                Guard.State(ProcessDiagramModel == null, "The diagram model cannot be null");

                var newNode = (ProcessNodeBase)_ProcessNodeFactory.CreateNode<TNode>(ProcessDiagramModel.DiagramContext);
                newNode.Data = newNode.FriendlyName;
                newNode.Description = description;

                double startY = 0;
                double startX = 0;
                // This must be read before the new node is added, otherwise the new node could be
                // found as its own predecessor.
                ProcessNodeBase lastProcessNode = getLastProcessNode();

                // With no earlier node the new node keeps its position at the origin (0, 0).
                if (lastProcessNode != null) {
                    //	shift the new node down from the last node 
                    startY = lastProcessNode.Bounds.Y + lastProcessNode.Bounds.Height + 45;
                    // Centres the new node under the last one. For example, if the last node is at
                    // X 0, Y 0 and is 550 wide and 55 high, and the new node is 170 wide, then
                    // startY = 0 + 55 + 45 = 100 and startX = 0 + (550 - 170) / 2 = 190.
                    startX = lastProcessNode.Bounds.X + (lastProcessNode.Bounds.Width - newNode.DefaultSize.Width) / 2;
                }

                newNode.Bounds = new Rect(new Point(startX, startY), newNode.DefaultSize);

                // The caller's action runs after the default bounds and description are set but
                // before the node joins the model, so it can override either.
                configurationAction?.Invoke((TNode)((IProcessNode)newNode));

                ProcessDiagramModel.Nodes.Add(newNode);

                // A node without a bottom connection point (the start node) connects from its
                // default one. The first node in a diagram is never connected.
                if (connectToPrevious && lastProcessNode != null)
                    new DiagramConnectionBuilder().CreateConnection(ProcessDiagramModel,
                        lastProcessNode.ConnectionPoints.FirstOrDefault(connectionPoint => connectionPoint.Edge == Edge.Bottom) ?? lastProcessNode.DefaultConnectionPoint,
                        newNode.DefaultConnectionPoint);

                // Returning the builder lets AppendNode calls be chained.
                return this;
            }
            catch (Exception ex) {
                // The failure is logged with the model and then rethrown with its original stack.
                ex.LogException("appending a node to the diagram [{0}]", ProcessDiagramModel);
                throw;
            }
        }
    }
}
