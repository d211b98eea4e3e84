/*
 * Writes an end node as an empty EndNode element and reads one back by creating a fresh end node
 * through the factory, so no node state is carried through the round trip. Deserialize ignores the
 * element's contents and the operating context, and Serialize uses the node it is given only for
 * error logging. Failures are logged with the process definition and rethrown unchanged.
 */
using System;
using System.Xml.Linq;

using Renravel.Common;
using MiriRa.BoundedContext;

namespace MiriRa.Process
{
	public class EndNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName
        {
            get { return "EndNode"; }
        }

		public EndNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory) { }

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                return ProcessNodeFactory.CreateNode<EndNode>(ProcessDiagramContext);
            }
            catch (Exception ex)
            {
                var processDefinitionName = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ex.LogException("deserializing [{0}] on [{1}]", NodeName, processDefinitionName);
                throw;
            }
        }

        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                // No type check is made here, so any node passed in is written as an EndNode
                // element.
                return new XElement(NodeName);
            }
            catch (Exception ex)
            {
                var processDefinitionName = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
                var nodeName = ExceptionLogger.Try(() => Convert.ToString(processNode));
                ex.LogException("serializing [{0}] on [{1}]", nodeName, processDefinitionName);
                throw;
            }
        }
    }
}
