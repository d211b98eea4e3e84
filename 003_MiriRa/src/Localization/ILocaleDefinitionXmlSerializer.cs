/*
 * Reads and writes locale definitions as XDocument. Reading requires the LibraryDco that the
 * locale belongs to.
 */
#region

using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;

#endregion

namespace MiriRa.Localization
{
    public interface ILocaleDefinitionXmlSerializer
    {
        ILocaleDefinition Deserialize(XDocument serializedLocaleDefinition, LibraryDco libraryDco);

        XDocument Serialize(ILocaleDefinition localeDefinition);
    }
}
