/*
 * Converts a diagram model to and from an XElement; deserializing also needs the owning process
 * definition and the operating context.
 */
using System.Xml.Linq;
using MiriRa.BoundedContext;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    public interface IProcessDiagramXmlSerializer
    {
        #region Methods

        IDiagramModel DeserializeModel(XElement serializedModel, IProcessDefinition processDefinition, IOperatingContext operatingContext);

        XElement SerializeModel(IDiagramModel diagram);

        #endregion
    }
}
