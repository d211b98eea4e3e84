/*
 * Converts between view diagram connections and XML. Serialize emits an empty element named after
 * the connection's type, and Deserialize builds a new connection from connection points and
 * optional segments supplied by the caller. Both methods log failures through ExceptionLogger and
 * rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.View
{
    public class ViewDiagramNodeConnectionXmlSerializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewDiagramNodeConnection Deserialize(XElement serializedElement, DiagramConnectionPoint source,
            DiagramConnectionPoint destination, IList<DiagramConnectionSegment> segments)
        {
            try
            {
                // Null segments select the two-point constructor. Any non-null list, even an empty
                // one, goes to the segment overload.
                return segments == null
                                     ? new ViewDiagramNodeConnection(source, destination)
                                     : new ViewDiagramNodeConnection(source, destination, segments);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "deserializing view element diagram node connection");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public XElement Serialize(ViewDiagramNodeConnection viewDiagramNodeConnection)
        {
            try
            {
                // The element has no attributes or children here; ToXml adds the node ids and
                // point indices afterwards.
                return new XElement(viewDiagramNodeConnection.Name);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "serializing view element diagram node connection [{0}]", viewDiagramNodeConnection);
                throw;
            }
        }
    }
}
