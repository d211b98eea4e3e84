/*
 * Copies selected process-diagram nodes and connections to the system clipboard as XML strings,
 * and pastes them back as new diagram elements. Copy packs node XML and connection XML into a
 * serializable container. When a start node is selected, it also packs the input/output variables.
 * Paste rebuilds the nodes, then the connections between pasted nodes, then the parent links. Each
 * node then gets a fresh id, a small offset and a higher z-order, and everything is added to the
 * diagram model. IsPasting reads true only while PasteNodes runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Process;
using MiriRa.TypeDefinition;

using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.View.ProcessEditor
{
    public class ProcessEditorClipboardManager
    {
        /// <summary>
        /// Format name derived from the container's full type name; copy and paste use this same
        /// key, so only data written by this class is recognised on paste.
        /// </summary>
        private static readonly string dataFormat = DataFormats.GetDataFormat(typeof(ProcessEditorClipboardData).FullName).Name;
        private readonly ProcessEditorViewModel processEditorViewModel;

        private bool m_isPasting;
        public bool IsPasting => m_isPasting;
        private IEnumerable<ISelectableElement> SelectedElements => processEditorViewModel.SelectedElements;
        private IProcessDefinition ProcessDefinition => processEditorViewModel.ProcessDefinition;
        private IProcessDiagramModel DiagramModel => processEditorViewModel.DiagramModel;
        private IProcessDiagramContext DiagramContext => processEditorViewModel.DiagramContext;

        public ProcessEditorClipboardManager(ProcessEditorViewModel processEditorViewModel)
        {
            this.processEditorViewModel = processEditorViewModel;
        }

        public void CopySelectedNodes()
        {
            // With an empty selection nothing is written and the clipboard keeps its previous
            // content.
            if (SelectedElements.Any())
            {
                ProcessEditorClipboardData clipboardData = new ProcessEditorClipboardData(
                    SelectedElements.OfType<IProcessNode>().Select(node => node.ToXml().ToString()).ToList(),
                    SelectedElements.OfType<IProcessNodeConnection>().Select(node => node.ToXml().ToString()).ToList());
                // Variables are attached only when a start node is among the selection; otherwise
                // InputOutputVariables stays null, which paste reads as "no variables to restore".
                if (SelectedElements.OfType<StartNode>().Any())
                {
                    IVariableDefinitionXmlSerializer variableDefinitionSerializer = VariableDefinitionXmlSerializer.Current;
                    clipboardData.InputOutputVariables = DiagramContext.RetrieveInputOutputVariables()
                        .Select(variable => variableDefinitionSerializer.SerializeVariable(variable).ToString()).ToList();
                }
                Clipboard.SetDataObject(new DataObject(dataFormat, clipboardData));
            }
        }

        /// <summary>
        /// Pastes the nodes from the clipboard.
        /// </summary>
        /// <returns>The pasted nodes</returns>
        public List<ISelectableElement> PasteNodes()
        {
            // Set before any parsing and cleared in the finally block, so it resets even when
            // deserialization throws.
            m_isPasting = true;
            try
            {
                List<ISelectableElement> newSelectedElements = new List<ISelectableElement>();
                IDataObject data = Clipboard.GetDataObject();
                if ((data != null) && data.GetDataPresent(dataFormat))
                {
                    ProcessEditorClipboardData clipboardData = data.GetData(dataFormat) as ProcessEditorClipboardData;
                    if (clipboardData != null)
                    {
                        List<ProcessNodeBase> newNodes = clipboardData.ProcessNodeXmlList.Select(o => (ProcessNodeBase)ProcessNodeBase.FromXml(XElement.Parse(o), processEditorViewModel.DiagramContext, processEditorViewModel.OperatingContext)).ToList();
                        // Variables are restored only when the clipboard carries them, the process
                        // has no base definition, and the target diagram has no start node yet.
                        if ((clipboardData.InputOutputVariables != null) && (ProcessDefinition.BaseProcessDefinition == null) &&
                            (!DiagramModel.Nodes.OfType<StartNode>().Any()))
                        {
                            IVariableDefinitionXmlSerializer variableDefinitionSerializer = VariableDefinitionXmlSerializer.Current;
                            ProcessDefinition.ResetInputOutputVariables(clipboardData.InputOutputVariables.Select(variableXml => variableDefinitionSerializer.DeserializeVariable(XElement.Parse(variableXml))));
                        }

                        List<IProcessNodeConnection> connections = new List<IProcessNodeConnection>();
                        foreach (XElement element in clipboardData.ProcessConnectionXmlList.Select(XElement.Parse))
                        {
                            // Endpoints are matched against the pasted nodes' original ids, which
                            // is why the ids are only replaced later in the node loop; a
                            // connection whose source or target was not copied finds no node and
                            // is dropped.
                            ProcessNodeBase fromNode = newNodes.FirstOrDefault(node => node.Id == element.OptionalAttribute<string>("From").IfNotNull(Identifier.Parse, null));
                            ProcessNodeBase toNode = newNodes.FirstOrDefault(node => node.Id == element.OptionalAttribute<string>("To").IfNotNull(Identifier.Parse, null));
                            if ((fromNode != null) && (toNode != null))
                            {
                                // The stored index is folded into four connection points:
                                // FromIndex 5 gives point 1, and a missing attribute gives point
                                // 0.
                                int fromIndex = element.OptionalAttribute("FromIndex", 0) % 4;
                                DiagramConnectionPoint fromPoint = fromNode.ConnectionPoints[fromIndex];
                                int toIndex = element.OptionalAttribute("ToIndex", 0) % 4;
                                DiagramConnectionPoint toPoint = toNode.ConnectionPoints[toIndex];
                                IProcessNodeConnection connection = ProcessNodeConnection.FromXml(element, fromPoint, toPoint);
                                connections.Add(connection);
                                newSelectedElements.Add(connection);
                            }
                        }
                        // Keyed by the original ids still held by the nodes; two pasted nodes
                        // sharing an id would make ToDictionary throw.
                        Dictionary<Identifier, ProcessNodeBase> elementDictionary = newNodes.ToDictionary(nodeBase => nodeBase.Id);
                        foreach (ProcessNodeBase newNode in newNodes)
                        {
                            // The node XML is parsed again to read the Parent attribute of the
                            // entry whose Id matches this node's still-original id.
                            string parentId = clipboardData.ProcessNodeXmlList.Select(XElement.Parse).Where(element => element.OptionalAttribute("Id") == newNode.Id.Value)
                                .Select(element => element.OptionalAttribute("Parent")).FirstOrDefault();
                            if (parentId.IsNotEmpty())
                            {
                                Identifier parentIdentifier = Identifier.Parse(parentId);
                                // A parent outside the pasted set is ignored, so the node ends up
                                // top-level; the cast requires any node with a pasted parent to be
                                // nestable.
                                if (elementDictionary.ContainsKey(parentIdentifier))
                                {
                                    ((INestableNode)newNode).SetParent(elementDictionary[parentIdentifier]);
                                }
                            }
                            // The new id is assigned only after the connection and parent lookups
                            // have used the old one, so the copy does not share ids with its
                            // source.
                            newNode.Id = GuidIdentifier.NewGuid;
                            // Shifts the copy so it does not cover the original, e.g. bounds at
                            // (100, 50) become (110, 60) with unchanged size.
                            newNode.Bounds = new Rect(newNode.Bounds.X + 10,
                                newNode.Bounds.Y + 10,
                                newNode.Bounds.Width, newNode.Bounds.Height);

                            ProcessNodeBase node = newNode;
                            node.ZOrder = node.ZOrder + 1;
                            DiagramModel.Nodes.Add(newNode);
                            newSelectedElements.Add(newNode);
                        }
                        // Connections are added after every node, so both endpoints are already in
                        // the model.
                        foreach (IProcessNodeConnection connection in connections)
                        {
                            DiagramModel.Connections.Add(connection);
                        }
                    }
                }
                // Holds connections first, then nodes; empty when the clipboard has no data in
                // this format.
                return newSelectedElements;
            }
            finally
            {
                m_isPasting = false;
            }
        }
    }

    /// <summary>
    /// Marked serializable so the clipboard can carry this custom type inside a DataObject.
    /// </summary>
    [Serializable]
    public class ProcessEditorClipboardData
    {
        public List<string> ProcessNodeXmlList { get; set; }
        public List<string> ProcessConnectionXmlList { get; set; }
        public List<string> InputOutputVariables { get; set; }

        /// <summary>
        /// InputOutputVariables is not set here; copy assigns it afterwards only when a start node
        /// is selected.
        /// </summary>
        public ProcessEditorClipboardData(List<string> processNodeXmlList, List<string> processConnectionXmlList)
        {
            ProcessNodeXmlList = processNodeXmlList;
            ProcessConnectionXmlList = processConnectionXmlList;
        }
    }
}
