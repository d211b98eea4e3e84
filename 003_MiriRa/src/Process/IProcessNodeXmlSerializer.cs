using System.Xml.Linq;
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines methods for serializing and deserializing process diagram nodes.
    /// </summary>
    [UsedImplicitly]
    public interface IProcessNodeXmlSerializer
    {
        #region Properties

        /// <summary>
        ///     Gets the name of the node this serializer handles.
        /// </summary>
        XName NodeName { get; }

        #endregion

        #region Methods

        /// <summary>
        ///     Creates a new instance of the diagram node represented by the provided serialized XML element.
        /// </summary>
        IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext);

        /// <summary>
        ///     Serializes a new instance of the diagram node represented by the provided serialized XML element.
        /// </summary>
        XElement Serialize(IProcessNode processNode);

        #endregion
    }
}
