/*
 * Turns one external process model file into a model definition data carrier for the
 * ModelDefinitionDao base class. CreateModelDefinitionDco filters by file extension, reads the
 * file through the injected file system service, parses it as XML, and takes the name and
 * identifier from its root element. Any failure is logged with the file name and rethrown.
 */
#region Using Directives

using System;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

#endregion

namespace Renravel.Dal
{
    [UsedImplicitly]
    public class ExternalProcessDefinitionDao : ModelDefinitionDao, IExternalProcessDefinitionDao
    {
        private readonly IFileSystemAccessService fileSystemAccessService;

        public ExternalProcessDefinitionDao( IModelFileSystemDao modelFileSystemDao
                                           , IFileSystemAccessService fileSystemAccessService )
            : base( modelFileSystemDao )
        {
            this.fileSystemAccessService = fileSystemAccessService;
        }

        /// <summary>
        /// Returns null, not an exception, for files whose original name lacks the external process
        /// extension. The extension comes from the static Settings, not from an injected ISettings.
        /// </summary>
        protected override ModelDefinitionDco CreateModelDefinitionDco( FileDetailDco fileDetailDco
                                                                      , ProjectDco projectDco
                                                                      , LibraryDco libraryDco )
        {
            try
            {
                if( !fileDetailDco.OriginalName.EndsWith( Settings.ExternalProcessModelFileExtension
                                                        , StringComparison.CurrentCultureIgnoreCase ) )
                {
                    return null;
                }

                // The extension test uses OriginalName, but the content is read from Name.
                XDocument externalProcessDocument = XDocument.Parse( this.fileSystemAccessService.ReadAllText( fileDetailDco.Name ) );
                var externalProcessEle = externalProcessDocument.RequiredElement( "ExternalProcessDefinition" );
                var name = externalProcessEle.RequiredAttribute( "Name" );
                var id = Identifier.Parse( externalProcessEle.RequiredAttribute( "ExternalProcessId" ) );

                // External processes carry no namespace extension, so null is passed in that
                // position, and the whole parsed document travels with the carrier.
                return new ModelDefinitionDco( ModelType.ExternalProcess, id, name, null, projectDco, libraryDco, externalProcessDocument );
            }
            catch( Exception exception )
            {
                string fileName = ExceptionLogger.Try( () => fileDetailDco.Name );

                ExceptionLogger.LogException( exception, "creating model definition data carrier object for file [{0}]", fileName );
                // throw; rethrows the same exception with its stack trace, so callers see the
                // original failure after it has been logged.
                throw;
            }
        }
    }
}
