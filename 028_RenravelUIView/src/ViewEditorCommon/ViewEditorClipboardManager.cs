/*
 * Copies selected view diagram nodes to the Windows clipboard as XML strings under a custom data
 * format, and pastes them back into a diagram model. Copying starts from the selected nodes and
 * also pulls in every node and connection reachable through outbound connections. Pasting rebuilds
 * nodes first, then connections whose two endpoint nodes both ended up in the model. While
 * pasting, it strips process links from node fields, may give nodes fresh identifiers and names,
 * and keeps IsPasting true until the paste finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Renravel.Common.Collection;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Utility;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.View;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class ViewEditorClipboardManager
    {
        /// <summary>
        /// Registered once per process from the clipboard data type's full name, so copy and paste
        /// always use the same format string.
        /// </summary>
        private static readonly string sClipboardDataFormatName;

        private readonly ViewElementContainerEditorViewModelBase mViewModelViewModel;
        /// <summary>
        /// Set for the whole of PasteNodes and cleared in its finally block, so it is reset even
        /// when parsing or model updates throw.
        /// </summary>
        public bool IsPasting { get; set; }

        static ViewEditorClipboardManager() =>
            sClipboardDataFormatName = DataFormats.GetDataFormat(typeof(ViewEditorClipboardData).FullName).Name;

        public ViewEditorClipboardManager(ViewElementContainerEditorViewModelBase viewModelViewModel)
        {
            this.mViewModelViewModel = viewModelViewModel;
        }

        public void CopySelectedNodes(List<ViewDiagramNode> selectedNodes, ClipboardOperation clipboardOperation,
            IEditableComponent ownerEditableComponent)
        {
            Guard.State(!clipboardOperation.HasAnyFlag(ClipboardOperation.Cut, ClipboardOperation.Copy),
                "Clipboard operation must be Cut or Copy");

            // An empty selection leaves the existing clipboard contents untouched.
            if(selectedNodes.Any())
            {
                OrderedHashSet<ISelectableElement> selectedDiagramElements = new OrderedHashSet<ISelectableElement>();

                AddSelectedNodes(selectedNodes, selectedDiagramElements);

                // Nodes and connections are stored as XML text, so paste rebuilds fresh objects
                // rather than sharing the copied instances.
                ViewEditorClipboardData clipboardData = new ViewEditorClipboardData(
                    selectedDiagramElements.OfType<ViewDiagramNode>().Select(node => node.ToXml().ToString()).ToList(),
                    selectedDiagramElements.OfType<ViewDiagramNodeConnection>().Select(node => node.ToXml().ToString())
                        .ToList(), clipboardOperation, ownerEditableComponent.Id.Value);

                Clipboard.SetDataObject(new DataObject(sClipboardDataFormatName, clipboardData));
            }
        }

        private static void AddSelectedNodes(List<ViewDiagramNode> selectedNodes,
            OrderedHashSet<ISelectableElement> selectedDiagramElements)
        {
            // Nodes are visited top to bottom by Bounds.Y, and each node's downstream nodes are
            // added right after it, so the stored list has owners and upstream nodes before what
            // hangs off them.
            foreach(ViewDiagramNode node in from node in selectedNodes
                                            orderby node.Bounds.Y
                                            select node)
            {
                selectedDiagramElements.Add(node);

                if(node.OutboundConnections != null)
                {
                    selectedDiagramElements.AddRange(node.OutboundConnections);

                    // Recursion adds downstream nodes even when they were not selected, so copying
                    // a node also copies the chain it leads into.
                    AddSelectedNodes(node.OutboundConnectedNodes, selectedDiagramElements);
                }
            }
        }

        public List<ISelectableElement> PasteNodes(ViewDiagramNode target, ViewDiagramModel viewDiagramModel)
        {
            this.IsPasting = true;

            try
            {
                List<ISelectableElement> pastedElements = new List<ISelectableElement>();

                IDataObject clipboardData = Clipboard.GetDataObject();

                if(clipboardData != null && clipboardData.GetDataPresent(sClipboardDataFormatName))
                {
                    if(clipboardData.GetData(sClipboardDataFormatName) is ViewEditorClipboardData versionEditorClipboardData)
                    {
                        List<ViewDiagramNode> nodes =
                            versionEditorClipboardData.ViewDiagramNodeXmlList.Select(nodeXml =>
                                this.ParseDiagramNode(nodeXml, viewDiagramModel)).ToList();

                        List<ViewDiagramNodeConnection> diagramNodeConnections =
                            GetConnections(versionEditorClipboardData, nodes, pastedElements);

                        // Keyed by each node's identifier from the clipboard, which is recorded
                        // before ChangeId runs, so owner lookups on later nodes still match copied
                        // identifiers; a repeated identifier makes Add throw.
                        Dictionary<Identifier, ViewDiagramNode> newNodes = new Dictionary<Identifier, ViewDiagramNode>();
                        foreach(ViewDiagramNode node in nodes)
                        {
                            newNodes.Add(node.Id, node);
                            if(node is PropertyViewElementDiagramNode propertyViewElementDiagramNode)
                            {
                                // The owner node must come earlier in the pasted list, otherwise
                                // the dictionary indexer throws; the top-to-bottom, owner-first
                                // copy order is what satisfies this.
                                propertyViewElementDiagramNode.UpdateOwnerNode(newNodes[propertyViewElementDiagramNode.OwnerNodeId]);
                            }

                            // A cut removes every linked process, while a copy keeps only
                            // processes whose owner identifier equals this editor view model's
                            // identifier.
                            if(versionEditorClipboardData.ClipboardOperation == ClipboardOperation.Cut)
                            {
                                this.CullLinkedProcesses(node, p => true);
                            }
                            else
                            {
                                this.CullLinkedProcesses(node, p => p.Owner.Id != this.mViewModelViewModel.Id);
                            }

                            // A new identifier is needed when the data came from another owner
                            // model or the identifier already exists in the container definition,
                            // so pasted nodes never collide with existing ones.
                            if(Identifier.Parse(versionEditorClipboardData.OwnerModelId) !=
                               viewDiagramModel.OwnerModelDefinition.Id ||
                               this.IsNodeInContainerDefinition(viewDiagramModel, node.Id))
                            {
                                node.ChangeId(GuidIdentifier.NewGuid);
                                this.EnsureUnusedNodeName(node);
                            }

                            // A node joins the model only when all its inbound neighbours are
                            // already there; because upstream nodes are processed first, a chain
                            // is added in order, and a node whose upstream node was left out is
                            // skipped.
                            if(node.InboundConnectedNodes.All(inboundNode =>
                                viewDiagramModel.Nodes.Contains(inboundNode)))
                            {
                                viewDiagramModel.Nodes.Add(node);
                                // Only nodes without inbound connections are attached under the
                                // target, since connected nodes hang off their pasted upstream
                                // node.
                                if(target != null && !node.InboundConnections.Any())
                                {
                                    this.mViewModelViewModel.AddChildToNode(viewDiagramModel, target, node);
                                }
                            }

                            // The node is returned as pasted even if it was not added to the
                            // model.
                            pastedElements.Add(node);
                        }

                        // must be added after nodes as items must exist for connections
                        foreach(ViewDiagramNodeConnection connection in diagramNodeConnections)
                        {
                            ViewDiagramNode from = connection.FromConnectionPoint.Connectable as ViewDiagramNode;
                            ViewDiagramNode to = connection.ToConnectionPoint.Connectable as ViewDiagramNode;
                            // A connection is dropped if either endpoint node was skipped earlier,
                            // so the model never holds a connection to a missing node.
                            if(viewDiagramModel.Nodes.Contains(from) && viewDiagramModel.Nodes.Contains(to))
                            {
                                viewDiagramModel.Connections.Add(connection);
                            }
                        }
                    }
                }

                return pastedElements;
            }
            finally
            {
                this.IsPasting = false;
            }
        }

        private ViewDiagramNode ParseDiagramNode(string nodeXml, ViewDiagramModel viewDiagramModel) =>
            ViewDiagramNode.FromXml(XElement.Parse(nodeXml), viewDiagramModel);

        private List<ViewDiagramNodeConnection> GetConnections(ViewEditorClipboardData versionEditorClipboardData,
            List<ViewDiagramNode> nodes, List<ISelectableElement> pastedElements)
        {
            List<ViewDiagramNodeConnection> diagramNodeConnections = new List<ViewDiagramNodeConnection>();
            // A connection is rebuilt only when both its From and To identifiers match nodes in
            // this paste; connections to nodes outside the copied set are dropped.
            foreach(XElement connectionXml in versionEditorClipboardData.ViewDiagramConnectionXmlList.Select(XElement.Parse))
            {
                ViewDiagramNode fromNode =
                    nodes.FirstOrDefault(node => node.Id == connectionXml.OptionalAttribute<string>("From").IfNotNull(Identifier.Parse));
                ViewDiagramNode toNode =
                    nodes.FirstOrDefault(node => node.Id == connectionXml.OptionalAttribute<string>("To").IfNotNull(Identifier.Parse));

                if(fromNode != null && toNode != null)
                {
                    // FromIndex and ToIndex pick the connection point by position in the node's
                    // ConnectionPoints list.
                    DiagramConnectionPoint fromConnectionPoint =
                        fromNode.ConnectionPoints[connectionXml.OptionalAttribute<int>("FromIndex")];

                    DiagramConnectionPoint toConnectionPoint =
                        toNode.ConnectionPoints[connectionXml.OptionalAttribute<int>("ToIndex")];

                    ViewDiagramNodeConnection diagramNodeConnection = ViewDiagramNodeConnection.FromXml(connectionXml,
                        fromConnectionPoint, toConnectionPoint);

                    diagramNodeConnections.Add(diagramNodeConnection);
                    // Connections go into pastedElements before any node does, so the returned
                    // list starts with connections.
                    pastedElements.Add(diagramNodeConnection);
                }
            }

            return diagramNodeConnections;
        }

        private void CullLinkedProcesses(ViewDiagramNode node, System.Predicate<IProcessDefinition> filter)
        {
            if(node is ViewElementDiagramNode viewElementNode)
            {
                // A field is selected if at least one process value passes the filter, but then
                // the keys of every process-valued entry in that field are collected, so all
                // process links in that field are removed, not only the filtered ones.
                Dictionary<string, IEnumerable<string>> linkedProperties = viewElementNode.DisplayFieldValues
                    .Where(fieldValues => fieldValues.RetrieveUserDefinedPropertyValues()
                        .Any(entry => entry.Value is IProcessDefinition process && filter(process)))
                    .ToDictionary(fieldValues => fieldValues.FieldName,
                        fieldValues => fieldValues.RetrieveUserDefinedPropertyValues()
                            .Where(entry => entry.Value is IProcessDefinition).Select(entry => entry.Key));

                foreach(KeyValuePair<string, IEnumerable<string>> entry in linkedProperties)
                {
                    string fieldName = entry.Key;
                    foreach(string propertyName in entry.Value)
                    {
                        viewElementNode.DisplayFieldValues[fieldName].Remove(propertyName);
                    }
                }
            }
        }

        private void EnsureUnusedNodeName(ViewDiagramNode node)
        {
            // Trailing digits are stripped to get the base name: "Field12" becomes "Field", while
            // "Label" stays unchanged.
            string nodeName = System.Text.RegularExpressions.Regex.Replace(node.Name, @"(.*?)[0-9]+$", "$1");

            if(this.mViewModelViewModel.AllDiagramNodes
                .Where(candidateNode => candidateNode != node).Where(candidateNode => candidateNode.Name.StartsWith(nodeName)).Any())
            {
                // Each other node whose name starts with the base contributes the number left
                // after removing the base, and non-numeric rests count as 0. With "Field",
                // "Field3" and "Fielder" present, the values are 0, 3 and 0, so the node is
                // renamed "Field4"; a lone existing "Label" makes the pasted node "Label1".
                int maxRemainder = this.mViewModelViewModel.AllDiagramNodes
                    .Where(candidateNode => candidateNode != node).Where(candidateNode => candidateNode.Name.StartsWith(nodeName))
                    .Select<ViewDiagramNode,string>(candidateNode => candidateNode.Name.RemoveAll(nodeName))
                    .Max(nodeNameIndex => int.TryParse(nodeNameIndex, out int index) ? index : 0);

                node.Name = nodeName + (maxRemainder + 1);
            }
        }

        private bool IsNodeInContainerDefinition(ViewDiagramModel wfGraphDiagramModel, Identifier nodeId)
        {
            IViewElementContainerDefinition containerModelDefinition =
                wfGraphDiagramModel.OwnerModelDefinition as IViewElementContainerDefinition;
            // Returns false when the owner model definition is not a view element container.
            return containerModelDefinition != null &&
                   containerModelDefinition.RetrieveAllDiagramNodes().Any(node => node.Id == nodeId);
        }
    }
}
