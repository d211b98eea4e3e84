/*
 * Converts change logs to and from XML documents. Deserializing also needs the library data
 * carrier, which Serialize does not take.
 */
using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace MiriRa.Change
{
  public interface IChangeHistoryXmlSerializer
  {
    #region Methods

    IChangeLog Deserialize(XDocument serializedChangeHistory, LibraryDco libraryDco);

    XDocument Serialize(IChangeLog changeLog);

    #endregion
  }
}
