using System.Collections.Generic;
using System.Xml.Linq;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines methods for serializing and deserializing process diagram nodes.
    /// </summary>
    public interface IProcessNodeConnectionXmlSerializer
    {
        #region Methods

        /// <summary>
        ///     Creates a new instance of the diagram node represented by the provided serialized XML element.
        /// </summary>
        IProcessNodeConnection Deserialize(XElement serializedElement, DiagramConnectionPoint source, DiagramConnectionPoint destination, IList<DiagramConnectionSegment> segments);

        /// <summary>
        ///     Serializes a new instance of the diagram node represented by the provided serialized XML element.
        /// </summary>
        XElement Serialize(IProcessNodeConnection processNodeConnection);

        #endregion
    }
}
