/*
 * Builds model definition data carriers for external reference metadata files. Like the external
 * process variant, it filters on extension, parses the file as XML and reads a required
 * ExternalReference element. Unlike that variant, it takes the extension from an injected
 * ISettings, also reads an optional NamespaceExtension attribute, and lets parse and lookup
 * failures propagate without logging.
 */
#region Using Directives

using System;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

#endregion

namespace Renravel.Dal
{
    [UsedImplicitly]
    public class ExternalReferenceDefinitionDao : ModelDefinitionDao, IExternalReferenceDefinitionDao
    {
        private readonly IFileSystemAccessService fileSystemAccessService;
        private readonly ISettings settings;

        public ExternalReferenceDefinitionDao( IFileSystemAccessService fileSystemAccessService
                                             , ISettings settings
                                             , IModelFileSystemDao modelFileSystemDao )
            : base( modelFileSystemDao )
        {
            this.fileSystemAccessService = fileSystemAccessService;
            this.settings = settings;
        }

        protected override ModelDefinitionDco CreateModelDefinitionDco( FileDetailDco fileDetailDco
                                                                      , ProjectDco projectDco
                                                                      , LibraryDco libraryDco )
        {
            // De-serialize external reference document
            if( !fileDetailDco.OriginalName.EndsWith( this.settings.ExternalReferenceMetadataExtension
                                                    , StringComparison.CurrentCultureIgnoreCase ) )
            {
                // Files with any other extension yield null; the comparison ignores case under the
                // current culture.
                return null;
            }

            var externalReferenceDocument = XDocument.Parse( this.fileSystemAccessService.ReadAllText( fileDetailDco.Name ) );
            var externalReferenceEle = externalReferenceDocument.RequiredElement( "ExternalReference" );
            var name = externalReferenceEle.RequiredAttribute( "Name" );
            // Unlike Name and Id, this attribute is read with OptionalAttribute, so the namespace
            // extension may be absent; whatever that call returns is passed straight into the
            // carrier.
            var namespaceExtension = externalReferenceEle.OptionalAttribute( "NamespaceExtension" );
            // The identifier attribute is named Id here, whereas external process files use
            // ExternalProcessId.
            var id = Identifier.Parse( externalReferenceEle.RequiredAttribute( "Id" ) );

            return new ModelDefinitionDco( ModelType.ExternalReference, id, name, namespaceExtension, projectDco, libraryDco, externalReferenceDocument );
        }
    }
}
