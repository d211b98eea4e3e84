/*
 * Creates new process nodes in a diagram model on request and re-runs node layout when the model's
 * nodes or connections change. A change monitor watches both collections and raises
 * ChangeDetected, which triggers a layout pass. Node creation and the layout pass both pause the
 * monitor while they edit the model and resume it in a finally block. This keeps their own edits
 * from being reported as new changes. PerformCleanup stops the monitor and detaches the handler.
 */
using System.Linq;
using System.Windows;
using Mindscape.WpfDiagramming;
using MiriRa.Common;
using MiriRa.Process;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Fluid interface for use in the Process Editor.
    /// </summary>
    public class ProcessEditorFluidBuilder
    {
        private readonly IProcessDiagramModel m_DiagramModel;
        private readonly ProcessDiagramElementChangeMonitor m_ProcessDiagramElementChangeMonitor;

        public ProcessEditorFluidBuilder(IProcessDiagramModel diagramModel)
        {
            m_DiagramModel = diagramModel;
            m_ProcessDiagramElementChangeMonitor =
                new ProcessDiagramElementChangeMonitor(m_DiagramModel.Nodes, m_DiagramModel.Connections);
            m_ProcessDiagramElementChangeMonitor.ChangeDetected += OnChangeDetected;
        }

        public void PerformCleanup()
        {
            if (m_ProcessDiagramElementChangeMonitor != null)
            {
                m_ProcessDiagramElementChangeMonitor.StopMonitoring();
                m_ProcessDiagramElementChangeMonitor.ChangeDetected -= OnChangeDetected;
            }
        }

        public void CreateNewNodeFromNodeRequest(CreateNodeRequest request)
        {
            // Requests without a source node or node type are ignored before the monitor is
            // paused.
            if (request.SourceNode == null || request.NodeType == null)
            {
                return;
            }

            // Pausing lets the node, parent, connection and bounds edits below finish before any
            // layout runs. A single layout pass follows at the end.
            m_ProcessDiagramElementChangeMonitor.Pause();

            try
            {
                var processNodeBuilder = new ProcessNodeBuilder();
                processNodeBuilder.NodeType = request.NodeType;

                Rect rectangle;
                // A connection-point request places the node in a band 100 to 150 below the
                // source, as wide as the source. For a source with bottom corners (0,200) and
                // (120,200), that band runs from (0,300) to (120,350). Other requests use a fixed
                // rectangle from (50,50) to (300,150).
                if (request.IsConnectionPointCreateRequest)
                {
                    rectangle = new Rect(
                        new Point(request.SourceNode.Bounds.BottomLeft.X, request.SourceNode.Bounds.BottomLeft.Y + 100),
                        new Point(request.SourceNode.Bounds.BottomRight.X, request.SourceNode.Bounds.BottomRight.Y + 150));
                }
                else
                {
                    rectangle = new Rect(new Point(50, 50), new Point(300, 150));
                }

                processNodeBuilder.CreateNode(m_DiagramModel, rectangle);

                // Takes the last node in the collection as the one just created. If it is not a
                // ProcessNodeBase, the method returns, and the finally block still resumes the
                // monitor.
                var processNodeBase = m_DiagramModel.Nodes[m_DiagramModel.Nodes.Count - 1] as ProcessNodeBase;
                if (processNodeBase == null)
                {
                    return;
                }

                INestableNode nestableNode = null;
                if (processNodeBase is INestableNode)
                {
                    nestableNode = processNodeBase as INestableNode;
                }

                // The new node becomes a sibling of the source. It is connected from the source's
                // point on SourceEdge to its own point on the default Edge, but only when both
                // nodes allow new connections.
                if (request.IsConnectionPointCreateRequest)
                {
                    if (nestableNode != null)
                    {
                        nestableNode.SetParent(request.SourceNode.Parent);
                    }

                    var diagramConnectionBuilder = new DiagramConnectionBuilder();
                    var point1 =
                        request.SourceNode.ConnectionPoints.FirstOrDefault(point => point.Edge == request.SourceEdge);
                    var point2 =
                        processNodeBase.ConnectionPoints.FirstOrDefault(point => point.Edge == default(Edge));
                    if (processNodeBase.CanReceiveNewConnections &&
                        request.SourceNode.CanOriginateNewConnections)
                    {
                        diagramConnectionBuilder.CreateConnection(m_DiagramModel, point1, point2);
                    }

                    // Centres the node under the source, 100 below it, at its default size. For a
                    // source with left 0, width 120 and bottom 200, and a default width of 80, the
                    // top-left is (0 + 60 - 40, 300) = (20, 300).
                    processNodeBase.Bounds = new Rect(
                        new Point(request.SourceNode.Bounds.BottomLeft.X + request.SourceNode.Bounds.Width / 2.0 -
                                  processNodeBase.DefaultSize.Width / 2.0,
                            request.SourceNode.Bounds.BottomLeft.Y + 100),
                        processNodeBase.DefaultSize);
                }
                else
                {
                    if (nestableNode != null)
                    {
                        // Here the new node is nested inside the source node instead of being
                        // connected to it.
                        nestableNode.SetParent(request.SourceNode);
                    }

                    processNodeBase.Bounds = new Rect(processNodeBase.Bounds.TopLeft,
                        processNodeBase.DefaultSize);
                }

                new ProcessNodeLayoutManager(m_DiagramModel).LayoutNodes();
            }
            finally
            {
                // Runs on both early return and exception, so monitoring always resumes.
                m_ProcessDiagramElementChangeMonitor.Resume();
            }
        }

        private void OnChangeDetected(object o, System.EventArgs s)
        {
            // Pausing stops the moves made by the layout pass from being reported as changes that
            // would trigger this handler again.
            m_ProcessDiagramElementChangeMonitor.Pause();
            try
            {
                new ProcessNodeLayoutManager(m_DiagramModel).LayoutNodes();
            }
            finally
            {
                m_ProcessDiagramElementChangeMonitor.Resume();
            }
        }
    }
}
