/*
 * Converts process flow diagrams to and from XML by overriding hooks of the flow diagram
 * serializer and handing each node or connection element to a serializer taken from the injected
 * factories. On reading, DeserializeModel clamps connection handle indexes and resets the per-read
 * maps before calling the base Deserialize. CreateDiagram captures the diagram context that
 * CreateNode later uses. CreateNode records parent nodes and pending child links, and these are
 * joined only after every node exists. On writing, SerializeModel serializes the diagram and then
 * reorders the node elements by execution order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;

using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming.FlowDiagrams;

namespace MiriRa.Process
{
    public class ProcessDiagramXmlSerializer : FlowDiagramXmlSerializer, IProcessDiagramXmlSerializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessDiagramXmlSerializer(IProcessNodeXmlSerializerFactory nodeSerializerFactory, IProcessNodeConnectionXmlSerializerFactory connectionSerializerFactory)
        {
            _nodeSerializerFactory = nodeSerializerFactory;
            _connectionSerializerFactory = connectionSerializerFactory;

            // The parent/child maps are created here and recreated at the start of each read, so
            // entries from an earlier read do not carry into a later read on the same instance.
            Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDiagramModel DeserializeModel(XElement serializedModel, IProcessDefinition processDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            try
            {
                // The initializer is stored rather than applied because the context exists only
                // once CreateDiagram runs inside Deserialize. The lambda captures this call's
                // arguments and stays assigned after the call returns.
                InitializeContext = context =>
                    {
                        context.ProcessDefinition = processDefinition;
                        context.OperatingContext = operatingContext;

                        context.UpdateInputOutputVariables(processDefinition.RetrieveInputOutputVariables());
                    };

                if (serializedModel != null)
                {
                    // Both ends of each connection are clamped before parsing, so a FromIndex of 6
                    // is read as 2.
                    FixInvalidConnectionHandles(serializedModel, "FromIndex");
                    FixInvalidConnectionHandles(serializedModel, "ToIndex");
                }

                // Fresh maps stop children from this document being resolved against parents
                // recorded by an earlier read on the same instance.
                Initialize();
                Diagram result = Deserialize(new XDocument(serializedModel));

                // Parent links are applied only after the whole document is read, because a child
                // element may come before its parent's element. A parent ID with no parent node
                // throws, and that exception is logged and rethrown below.
                foreach (var parentChildrenMap in _parentChildrenMap)
                {
                    var parentId = parentChildrenMap.Key;
                    var children = parentChildrenMap.Value;

                    if (_nodeMap.TryGetValue(parentId, out IParentNode parent))
                    {
                        foreach (var child in children)
                        {
                            child.SetParent(parent);
                        }
                    }
                    else
                    {
                        throw new KeyNotFoundException($"The parent node with ID = {parentId} was not defined in the document.");
                    }
                }

                // Runs after parents are set, so the orphan check sees the final structure.
                NotifyOnOrphanedNodes(result);
                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deserializing diagram for process [{0}]", processDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public XElement SerializeModel(IDiagramModel diagram)
        {
            try
            {
                XDocument serializedDocument = Serialize((Diagram) diagram);
                serializedDocument = EnsureExecutionOrder(diagram, serializedDocument);
                return serializedDocument.Elements().First();
            }
            catch (Exception ex)
            {
                // The process definition is fetched only to label the log entry.
                var processDefinition = ExceptionLogger.Try(() => ((ProcessDiagramModel) diagram).DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(ex, "serializing diagram for process [{0}]", processDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string GetId(object sourceObject)
        {
            // Every object whose ID is requested must implement IIdentifierProvider, or the cast
            // throws.
            return Convert.ToString(((IIdentifierProvider) sourceObject).Id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Diagram CreateDiagram()
        {
            var diagramModel = ServiceFactory.Current.Create<IProcessDiagramModel>();
            // CreateNode reads the operating context from this field, so nodes can only be created
            // after this method has run.
            _context = diagramModel.DiagramContext;

            if (InitializeContext != null && _context != null)
            {
                InitializeContext(_context);
            }

            return (Diagram) diagramModel;
        }

       [MethodImpl(MethodImplOptions.NoInlining)]
        protected override XElement SerializeConnectionCore(DiagramConnection connection)
        {
            if (connection is IProcessNodeConnection processConnection)
            {
                // On writing, the connection serializer is chosen by the connection's Name; on
                // reading it is chosen by the element's local name.
                var serializer = _connectionSerializerFactory.CreateSerializer(processConnection.Name);
                return serializer.Serialize(processConnection);
            }

            return base.SerializeConnectionCore(connection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DiagramConnection CreateConnection(XElement serializedElement, DiagramConnectionPoint source, DiagramConnectionPoint destination,
                                                              IList<DiagramConnectionSegment> segments)
        {
            var serializer = _connectionSerializerFactory.CreateSerializer(serializedElement.Name.LocalName);
            // If the factory has no serializer or the serializer returns null, the base class
            // builds a plain connection instead.
            if (serializer != null)
            {
                var processNodeConnection = serializer.Deserialize(serializedElement, source, destination, segments);
                if (processNodeConnection != null)
                {
                    processNodeConnection.Id = Identifier.Parse(serializedElement.RequiredAttribute("ID"));
                    return (DiagramConnection) processNodeConnection;
                }
            }

            return base.CreateConnection(serializedElement, source, destination, segments);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DiagramNode CreateNode(XElement serializedElement)
        {
            try
            {
                var serializer = _nodeSerializerFactory.CreateSerializer(serializedElement.Name.LocalName, _context);
                Guard.State(serializer == null, "Cannot locate serializer for node " + serializedElement);
                // Relies on _context having been set by CreateDiagram.
                var node = serializer.Deserialize(serializedElement, _context.OperatingContext);

                node.Id = Identifier.Parse(serializedElement.RequiredAttribute("ID"));
                node.Description = serializedElement.OptionalAttribute("Description");

                // Inner node
                if (node is IParentNode parentNode)
                {
                    // A node can be both a parent and nestable, so both blocks may apply to the
                    // same node and nested containers are supported.
                    _nodeMap[node.Id] = parentNode;
                }

                // Child of inner node
                if (node is INestableNode nestableNode)
                {
                    // A missing or empty Parent attribute leaves the node at top level.
                    var parentId = serializedElement.OptionalAttribute("Parent");
                    if (!parentId.IsEmpty())
                    {
                        var parentIdentifier = Identifier.Parse(parentId);
                        if (_parentChildrenMap.TryGetValue(parentIdentifier, out var children))
                        {
                            // The Contains check keeps the same node instance from being listed
                            // twice under one parent.
                            if (!children.Contains(nestableNode))
                            {
                                children.Add(nestableNode);
                            }
                        }
                        else
                        {
                            children = new List<INestableNode> {nestableNode};
                            _parentChildrenMap.Add(parentIdentifier, children);
                        }
                    }
                }

                return (DiagramNode) node;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "Error deserializing node [{0}] (Element: [{1}])", serializedElement.Name.LocalName, serializedElement);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override XElement SerializeNodeCore(DiagramNode node)
        {
            if (node is IProcessNode processNode)
            {
                try
                {
                    // The serializer is chosen by the node's runtime type name when writing, but
                    // by element name when reading in CreateNode.
                    var serializer = _nodeSerializerFactory.CreateSerializer(processNode.GetType().Name, processNode.DiagramContext);
                    var serializedNode = serializer.Serialize(processNode);
                    // Description is written here for every process node, matching the read in
                    // CreateNode; a null description removes the attribute.
                    serializedNode.SetAttributeValue("Description", processNode.Description);

                    if (processNode is INestableNode)
                    {
                        // Parent is written only when the node's parent exposes an ID; CreateNode
                        // reads this attribute back.
                        if (node.Parent is IIdentifierProvider parent)
                        {
                            serializedNode.SetAttributeValue("Parent", parent.Id);
                        }
                    }

                    return serializedNode;
                }
                catch (Exception ex)
                {
                    throw new SerializationException($"Error serializing node {processNode.GetType()} ({processNode.NodeText})", ex);
                }
            }

            return base.SerializeNodeCore(node);
        }

        /// <summary>
        /// Evaluate each node in the specified diagram to see if it is now in an orphaned state and notify accordingly
        /// </summary>
        /// <param name="model"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyOnOrphanedNodes(Diagram model)
        {
            // Only IProcessNode instances...
            List<IProcessNode> nodes = model.Nodes.OfType<IProcessNode>().ToList();

            if (nodes.IsNotEmpty())
            {
                // A node counts as orphaned when its inbound connected nodes are null or empty.
                foreach (IProcessNode node in nodes.Where(node => node.InboundConnectedNodes.IsNullOrEmpty()))
                {
                    node.RaiseIsOrphanChanged();
                }
            }
        }

        /// <summary>
        /// Permute the nodes defined in the XElement stored in the specified IDiagramModel such that they are in the order
        /// implied by the total ordering of the diagram model (wrt/ execution).
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="serializedDocument"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        XDocument EnsureExecutionOrder(IDiagramModel diagram, XDocument serializedDocument)
        {
            // Works on a copy so the document produced by Serialize is not modified.
            XDocument result = new XDocument(serializedDocument);
            // First throws if the serialized document has no Nodes element.
            XElement nodesElement = result.Descendants("Nodes").First();

            Dictionary<string, XElement> unsortedNodes = new Dictionary<string, XElement>();
            foreach (XElement element in nodesElement.Elements())
            {
                string key = element.RequiredAttribute("ID");
                // Add throws if two node elements share an ID.
                unsortedNodes.Add(key, element);
            }

            // Elements are removed and then re-added, so each element appears exactly once in the
            // output.
            nodesElement.RemoveNodes();
            foreach (IProcessNode node in ((IProcessDiagramModel) diagram).RetrieveNodesInExecutionOrder())
            {
                string key = node.Id.Value;
                // Nodes in the execution order that have no element are skipped.
                if (unsortedNodes.ContainsKey(key))
                {
                    nodesElement.Add(unsortedNodes[key]);
                    unsortedNodes.Remove(key);
                }
            }

            // Elements the execution order never reached are appended in the dictionary's
            // enumeration order. For example, with elements A, B, C and execution order C, A, the
            // output is C, A, B.
            if (unsortedNodes.Any())
            {
                foreach (XElement element in unsortedNodes.Values)
                {
                    nodesElement.Add(element);
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Initialize()
        {
            _nodeMap = new Dictionary<Identifier, IParentNode>();
            _parentChildrenMap = new Dictionary<Identifier, List<INestableNode>>();
        }

        /// <summary>
        /// Reduces connection handle indexes above 3 to their value modulo 4.
        /// </summary>
        /// <param name="modelElement"></param>
        /// <param name="indexAttributeName"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void FixInvalidConnectionHandles(XElement modelElement, string indexAttributeName)
        {
            // XPath compares the attribute numerically, so only direct children of Connections
            // with an index above 3 are selected; a value of 5 becomes 1.
            string xp = $"./Connections/*[@{indexAttributeName} > 3]";
            foreach (var element in modelElement.XPathSelectElements(xp))
            {
                var index = element.RequiredAttribute<int>(indexAttributeName);
                element.SetAttributeValue(indexAttributeName, index % 4);
            }
        }

        private readonly IProcessNodeConnectionXmlSerializerFactory _connectionSerializerFactory;
        private readonly IProcessNodeXmlSerializerFactory _nodeSerializerFactory;


        /// <summary>
        /// Set by CreateDiagram on each read and shared with CreateNode.
        /// </summary>
        private IProcessDiagramContext _context;

        /// <summary>
        /// Children waiting for their parent, keyed by the parent ID from each child's Parent
        /// attribute; DeserializeModel resolves them after the read.
        /// </summary>
        private Dictionary<Identifier, List<INestableNode>> _parentChildrenMap;
        /// <summary>
        /// Parent nodes created during the current read, keyed by their ID.
        /// </summary>
        private Dictionary<Identifier, IParentNode> _nodeMap;
        private Action<IProcessDiagramContext> _initializeContext;

        private Action<IProcessDiagramContext> InitializeContext { get { return _initializeContext; } set { _initializeContext = value; } }
    }
}
