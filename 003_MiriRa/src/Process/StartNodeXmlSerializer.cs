/*
 * Reads and writes start nodes as XML. A start node is written as an empty "StartNode" element.
 * Reading ignores the element's content and the operating context and has the factory create a new
 * StartNode bound to this serializer's diagram context. Error paths log the node and the process
 * definition's text, then rethrow.
 */
using System;
using System.Xml.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.Process
{
    public class StartNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName => "StartNode";

        public StartNodeXmlSerializer
            (
                IProcessDiagramContext processDiagramContext,
                IProcessNodeFactory nodeFactory
            ) : base(processDiagramContext, nodeFactory)
        {
        }

        public override IProcessNode Deserialize
            (
                XElement serializedElement,
                IOperatingContext operatingContext
            )
        {
            try
            {
                // The new node is tied to the serializer's own diagram context, not to anything in
                // the element.
                return ProcessNodeFactory.CreateNode<StartNode>(ProcessDiagramContext);
            }
            catch (Exception exception)
            {
                // Deserialization has no node yet, so the location comes from the serializer's
                // context; Serialize takes it from the node's own context instead.
                var processDefinitionLocation = ExceptionLogger.Try<string>(GetProcessDefinitionLocation);
                ExceptionLogger.LogException(exception, "deserializing [{0}] on [{1}]", NodeName, processDefinitionLocation);
                throw;
            }
        }

        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                // Nothing beyond the name is written, since the start node's variables are read
                // from the process definition rather than held on the node.
                return new XElement(NodeName);
            }
            catch (Exception exception)
            {
                var processDefinitionLocation = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
                var targetNode = ExceptionLogger.Try(() => Convert.ToString(processNode));
                ExceptionLogger.LogException(exception, "serializing [{0}] on [{1}]", targetNode, processDefinitionLocation);
                throw;
            }
        }

        private string GetProcessDefinitionLocation()
        {
            return Convert.ToString(ProcessDiagramContext.ProcessDefinition);
        }
    }
}
