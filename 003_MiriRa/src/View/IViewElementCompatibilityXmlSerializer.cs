/*
 * Converts an IViewElementCompatibility to and from an XDocument; deserializing also takes the
 * LibraryDco the model belongs to.
 */
using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace MiriRa.View
{
    public interface IViewElementCompatibilityXmlSerializer
    {
        IViewElementCompatibility Deserialize(XDocument serializedViewElementCompatibility, LibraryDco libraryDco);
        XDocument Serialize(IViewElementCompatibility viewElementCompatibility);
    }
}
