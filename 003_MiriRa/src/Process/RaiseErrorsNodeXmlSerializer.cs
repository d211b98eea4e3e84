/*
 * Maps Raise Errors nodes to and from an empty XML element named RaiseErrorsNode. The node stores
 * no data, so Serialize writes only the element name and Deserialize ignores the element's content
 * and asks the node factory for a fresh node in the serializer's diagram context. On failure, both
 * methods log the process definition text and rethrow.
 */
using System;
using System.Xml.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;

namespace MiriRa.Process
{
    internal class RaiseErrorsNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName
        {
            get { return "RaiseErrorsNode"; }
        }

        public RaiseErrorsNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory)
        {
        }

        #region Overrides of ProcessNodeXmlSerializerBase

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                // Neither serializedElement nor operatingContext is read, because a new node needs
                // only the diagram context.
                return ProcessNodeFactory.CreateNode<RaiseErrorsNode>(ProcessDiagramContext);
            }
            catch (Exception ex)
            {
                string processDef = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(ex, "deserializing [{0}] on [{1}]", NodeName, processDef);
                throw;
            }
        }

        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                // No attributes or children are written, and processNode itself is read only by
                // the error path.
                return new XElement(NodeName);
            }
            catch (Exception ex)
            {
                // The process definition and the node text are gathered through
                // ExceptionLogger.Try for the log message.
                string processDef = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
                string nodeText = ExceptionLogger.Try(() => Convert.ToString(processNode));

                ExceptionLogger.LogException(ex, "serializing [{0}] on [{1}]", nodeText, processDef);
                throw;
            }
        }

        #endregion
    }
}
