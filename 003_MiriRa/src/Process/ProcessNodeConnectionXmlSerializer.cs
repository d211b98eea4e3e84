/*
 * Converts process node connections to and from XML. Deserialization ignores the element's content
 * and builds the connection from the endpoints and segments the caller passes. Serialization
 * writes only an empty element named after the connection. Both log any failure and rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    public class ProcessNodeConnectionXmlSerializer : IProcessNodeConnectionXmlSerializer
    {
        public IProcessNodeConnection Deserialize(XElement serializedElement, DiagramConnectionPoint source, DiagramConnectionPoint destination, IList<DiagramConnectionSegment> segments)
        {
            try
            {
                // Only a null segment list selects the endpoint-only constructor; an empty list
                // still goes to the overload that takes segments.
                return segments == null
                        ? new ProcessNodeConnection(source, destination)
                        : new ProcessNodeConnection(source, destination, segments);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deserializing process connection");
                throw;
            }
        }

        public XElement Serialize(IProcessNodeConnection processNodeConnection)
        {
            try
            {
                // No endpoints or segments are written into the element, only the connection's
                // name.
                return new XElement(processNodeConnection.Name);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "serializing process connection [{0}]", processNodeConnection);
                throw;
            }
        }
    }
}
