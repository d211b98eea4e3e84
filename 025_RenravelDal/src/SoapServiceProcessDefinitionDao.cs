/*
 * Builds a ModelDefinitionDco from SOAP service-process model files, mirroring the gRPC variant
 * except for the extension and ModelType. Files with another extension yield null. Matching files
 * are read through the injected file-system service, parsed as XML, and mined for the
 * ServiceProcessDefinition name and ServiceProcessId.
 */
using System;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal
{
  [UsedImplicitly]
  public class SoapServiceProcessDefinitionDao : ModelDefinitionDao, ISoapServiceProcessDefinitionDao
  {
    #region Fields

    private readonly IFileSystemAccessService fileSystemAccessService;
    #endregion

    #region Constructors

    public SoapServiceProcessDefinitionDao(IModelFileSystemDao modelFileSystemDao, IFileSystemAccessService fileSystemAccessService)
        : base(modelFileSystemDao)
    {
      this.fileSystemAccessService = fileSystemAccessService;
    }
    #endregion

    #region implementation

    protected override ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco, ProjectDco projectDco, LibraryDco libraryDco)
    {
      try
      {
        // Case is ignored, so an upper-case extension still counts as a SOAP service-process file.
        if (!fileDetailDco.OriginalName.EndsWith(Settings.SoapServiceProcessModelFileExtension, StringComparison.CurrentCultureIgnoreCase))
          return null;

        var xDoc = XDocument.Parse(fileSystemAccessService.ReadAllText(fileDetailDco.Name));
        var basicInformationNode = xDoc.RequiredElement("ServiceProcessDefinition");

        var name = basicInformationNode.RequiredAttribute("Name");
        var identifier = Identifier.Parse(basicInformationNode.RequiredAttribute("ServiceProcessId"));

        // The fourth argument stays null, and the parsed XDocument itself is passed on, so
        // consumers reuse it without reading the file again.
        return new ModelDefinitionDco(ModelType.SoapServiceProcess, identifier, name, null, projectDco, libraryDco, xDoc);
      }
      catch (Exception e)
      {
        // The file name for the log message is fetched through ExceptionLogger.Try rather than
        // read directly.
        var fileName = ExceptionLogger.Try(() => fileDetailDco.Name);
        ExceptionLogger.LogException(e, "creating model definition data carrier object for file [{0}]", fileName);
        // A bare throw rethrows the original exception with its stack trace intact once it is
        // logged.
        throw;
      }
    }
    #endregion
  }
}
