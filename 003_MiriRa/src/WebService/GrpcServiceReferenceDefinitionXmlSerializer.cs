/*
 * Converts gRPC service reference definitions to and from XML whose root element
 * GrpcServiceReference carries Id, Name and an optional NamespaceExtension attribute, plus an
 * optional Description element. Tags and service addresses are read and written by base-class
 * helpers. Deserialize mirrors what Serialize writes, and both methods log any exception and
 * rethrow it.
 */
using System;
using System.Xml.Linq;
using System.Runtime.CompilerServices;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.TypeDefinition;
using MiriRa.Project;

namespace MiriRa.WebService
{
    public class GrpcServiceReferenceDefinitionXmlSerializer : ServiceReferenceDefinitionXmlSerializer, IGrpcServiceReferenceDefinitionXmlSerializer
    {
        #region IGrpcServiceReferenceDefinitionXmlSerializer implementation

        /// <summary>
        /// Returns null when the root lookup yields null, which LoadModelDefinitions then skips.
        /// Otherwise it parses Id, reads the optional Name, builds the namespace, then fills
        /// Description, tags and service addresses, passing libraryDco along for the addresses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IGrpcServiceReferenceDefinition Deserialize(XDocument modelDefinitionXml, LibraryDco libraryDco)
        
        {
            try
            {
                GrpcServiceReferenceDefinition grpcServiceReferenceDefinition = null;

                var grpcServiceReferenceElement = modelDefinitionXml.RequiredElement("GrpcServiceReference");
                if (grpcServiceReferenceElement != null)
                {
                    // Identifier.Parse runs on the required Id attribute, so a malformed Id throws
                    // here and is logged and rethrown below.
                    var id = Identifier.Parse(grpcServiceReferenceElement.RequiredAttribute("Id"));

                    var name = grpcServiceReferenceElement.OptionalAttribute("Name");

                    // The namespace combines the optional extension with a LazyLibraryDefinition
                    // wrapper around libraryDco and the gRPC service reference model type.
                    var namespaceInfo = new NamespaceInfo(grpcServiceReferenceElement.OptionalAttribute("NamespaceExtension"),
                                                          new MiriRa.Project.LazyLibraryDefinition(libraryDco),
                                                          ModelType.GrpcServiceReference);

                    grpcServiceReferenceDefinition = new GrpcServiceReferenceDefinition(name, id, libraryDco, namespaceInfo);

                    // optional element! might not be there
                    grpcServiceReferenceDefinition.Description = grpcServiceReferenceElement.OptionalElement<string>("Description");

                    DeserializeTags(grpcServiceReferenceElement, grpcServiceReferenceDefinition);

                    DeserializeServiceAddresses(grpcServiceReferenceElement, grpcServiceReferenceDefinition, libraryDco);
                }      

                return grpcServiceReferenceDefinition;
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "deserializing a gRPC service reference definition");
                throw;
            }
        }

        /// <summary>
        /// Rejects a null definition through Guard, then writes Id and Name, conditional parts,
        /// tags and service addresses into a new single-root document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public XDocument Serialize(IGrpcServiceReferenceDefinition grpcServiceReferenceDefinition)
        {
            
            try
            {
                Guard.NullArgument(grpcServiceReferenceDefinition, nameof(grpcServiceReferenceDefinition));

                var grpcServiceReferenceDefinitionElement = new XElement("GrpcServiceReference");

                grpcServiceReferenceDefinitionElement.Add(new XAttribute("Id", grpcServiceReferenceDefinition.Id));
                grpcServiceReferenceDefinitionElement.Add(new XAttribute("Name", grpcServiceReferenceDefinition.Name));
                // NamespaceExtension is written only when a namespace exists and its extension
                // root is non-empty, matching the optional read in Deserialize.
                if (grpcServiceReferenceDefinition.Namespace != null &&
                    grpcServiceReferenceDefinition.Namespace.NamespaceExtensionRoot.IsNotEmpty())
                {
                    grpcServiceReferenceDefinitionElement
                       .Add(new XAttribute("NamespaceExtension",
                                           grpcServiceReferenceDefinition.Namespace.NamespaceExtensionRoot));
                }

                // Optional element
                if (grpcServiceReferenceDefinition.Description.IsNotEmpty())
                {
                    grpcServiceReferenceDefinitionElement
                       .Add(new XElement("Description", grpcServiceReferenceDefinition.Description));
                }

                SerializeTags(grpcServiceReferenceDefinition, grpcServiceReferenceDefinitionElement);

                SerializeServiceAddresses(grpcServiceReferenceDefinition, grpcServiceReferenceDefinitionElement);

                return new XDocument(grpcServiceReferenceDefinitionElement);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "serializing gRPC Service Reference [{0}]", grpcServiceReferenceDefinition);
                throw;
            }
        }

        #endregion
    }
}
