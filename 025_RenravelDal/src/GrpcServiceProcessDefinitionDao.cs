/*
 * Recognises gRPC service-process model files and builds a ModelDefinitionDco from their XML for
 * the ModelDefinitionDao base class. The override checks the extension, reads the text through the
 * injected file-system service and parses it. It then takes the name and identifier from the
 * ServiceProcessDefinition element and keeps the whole parsed document in the carrier.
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
  public class GrpcServiceProcessDefinitionDao : ModelDefinitionDao, IGrpcServiceProcessDefinitionDao
  {
    #region Fields

    private readonly IFileSystemAccessService fileSystemAccessService;
    #endregion

    #region Constructors

    public GrpcServiceProcessDefinitionDao(IModelFileSystemDao modelFileSystemDao, IFileSystemAccessService fileSystemAccessService)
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
        // Null tells the caller this file is not a gRPC service-process model; the extension test
        // ignores case.
        if (!fileDetailDco.OriginalName.EndsWith(Settings.GrpcServiceProcessModelFileExtension, StringComparison.CurrentCultureIgnoreCase))
          return null;

        // The extension is checked on OriginalName, but the content is read via Name.
        var xDoc = XDocument.Parse(fileSystemAccessService.ReadAllText(fileDetailDco.Name));
        var basicInformationNode = xDoc.RequiredElement("ServiceProcessDefinition");

        var name = basicInformationNode.RequiredAttribute("Name");
        var identifier = Identifier.Parse(basicInformationNode.RequiredAttribute("ServiceProcessId"));

        return new ModelDefinitionDco(ModelType.GrpcServiceProcess, identifier, name, null, projectDco, libraryDco, xDoc);
      }
      catch (Exception e)
      {
        var fileName = ExceptionLogger.Try(() => fileDetailDco.Name);
        ExceptionLogger.LogException(e, "creating model definition data carrier object for file [{0}]", fileName);
        // Failures from reading, parsing or identifier parsing are logged with the file name, then
        // rethrown with a bare throw so the original stack trace survives.
        throw;
      }
    }
    #endregion
  }
}
