/*
 * Converts an external reference definition to and from an XML document whose root is an
 * ExternalReference element. Deserialize reads the Id, Name and NamespaceExtension attributes and
 * a Description element, and builds the definition. It then resolves the Reference attribute and
 * each Dependency child by name through ExternalReferenceResourceService, and finally reads tags
 * through the base class. Serialize writes the same attributes and elements back, naming resources
 * only by their Name, so a round trip depends on FindByName finding a resource with that name in
 * the library. Both public methods log any exception with context and rethrow it unchanged.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.ExternalService
{
    [UsedImplicitly]
    public class ExternalReferenceDefinitionXmlSerializer : ModelDefinitionXmlSerializer, IExternalReferenceDefinitionXmlSerializer
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IExternalReferenceDefinition Deserialize(XDocument modelDefinitionXml, LibraryDco libraryDco)
        {
            try
            {
                ExternalReferenceDefinition result = null;
                var extReferenceElement = modelDefinitionXml.RequiredElement("ExternalReference");

                if (extReferenceElement != null)
                {
                    // Id is required and must parse as an Identifier; a parse failure reaches the
                    // catch block, where it is logged and rethrown.
                    var id = Identifier.Parse(extReferenceElement.RequiredAttribute("Id"));
                    var name = extReferenceElement.OptionalAttribute("Name");
                    // The namespace wraps the library in a LazyLibraryDefinition and is marked as
                    // an ExternalReference model type; the optional NamespaceExtension attribute
                    // is the value Serialize writes from NamespaceExtensionRoot.
                    var namespaceInfo = new NamespaceInfo(extReferenceElement.OptionalAttribute("NamespaceExtension"), new LazyLibraryDefinition(libraryDco), ModelType.ExternalReference);
                    result = new ExternalReferenceDefinition(name, id, libraryDco, namespaceInfo)
                    {Description = extReferenceElement.OptionalElement<string>("Description")};

                    // The definition has to exist before references are resolved, because it is
                    // passed to FindByName as the owner of each looked-up resource; a missing or
                    // empty Reference attribute leaves Reference null.
                    result.Reference = FindReference(extReferenceElement, libraryDco, result);
                    // Dependencies and tags are read only after the definition is built, since
                    // both are attached to it; DeserializeTags comes from the base class.
                    DeserializeDependencies(extReferenceElement, result, libraryDco);
                    DeserializeTags(extReferenceElement, result);
                }
                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deserializing view element for library [{0}]", libraryDco);
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public XDocument Serialize(IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                // Null input is rejected before any XML is built; the resulting exception is
                // logged and rethrown like any other.
                Guard.NullArgument(externalReferenceDefinition, nameof(externalReferenceDefinition));

                var result = new XElement("ExternalReference");
                result.Add(new XAttribute("Id", externalReferenceDefinition.Id));
                result.Add(new XAttribute("Name", externalReferenceDefinition.Name));

                // NamespaceExtension is written only when a namespace exists and its extension
                // root is non-empty, so a definition without one produces no attribute at all
                // instead of an empty one.
                if (externalReferenceDefinition.Namespace != null && externalReferenceDefinition.Namespace.NamespaceExtensionRoot.IsNotEmpty())
                {
                    result.Add(new XAttribute("NamespaceExtension", externalReferenceDefinition.Namespace.NamespaceExtensionRoot));
                }

                if (externalReferenceDefinition.Description.IsNotEmpty())
                {
                    result.Add(new XElement("Description", externalReferenceDefinition.Description));
                }

                // Only the resource name is stored; Deserialize turns it back into a resource
                // through FindReference.
                if (externalReferenceDefinition.Reference != null)
                {
                    result.Add(new XAttribute("Reference", externalReferenceDefinition.Reference.Name));
                }

                // Dependencies and tags follow the attributes and Description, added as child
                // elements of the root.
                SerializeDependencies(externalReferenceDefinition, result);

                SerializeTags(externalReferenceDefinition, result);

                return new XDocument(result);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "serializing External Reference [{0}]", externalReferenceDefinition);
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SerializeDependencies(IExternalReferenceDefinition externalReferenceDefinition, XElement result)
        {
            if (externalReferenceDefinition.Dependencies.IsNotEmpty())
            {
                // Dependencies with a null Reference are dropped, and the Dependencies element is
                // added only if at least one remains; for example three dependencies with one null
                // reference produce two Dependency elements, and all null produce no Dependencies
                // element.
                var actualDependencies = externalReferenceDefinition.Dependencies.Where((dependency) => dependency.Reference != null).ToList();
                if (actualDependencies.Any())
                {
                    var dependenciesElement = new XElement("Dependencies");
                    result.Add(dependenciesElement);
                    foreach (var dependency in actualDependencies)
                    {
                        var dependencyElement = new XElement("Dependency", new XAttribute("Reference", dependency.Reference.Name));
                        dependenciesElement.Add(dependencyElement);
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DeserializeDependencies(XElement extReferenceElement, ExternalReferenceDefinition result,
            LibraryDco libraryDco)
        {
            var dependenciesElement = extReferenceElement.Element("Dependencies");
            if (dependenciesElement != null)
            {
                // Each Dependency element names its resource in a Reference attribute, read by the
                // same FindReference used for the root; elements with no name, or for which the
                // lookup returns null, are skipped instead of added.
                foreach (var dependencyElement in dependenciesElement.Elements("Dependency"))
                {
                    var dependency = FindReference(dependencyElement, libraryDco, result);
                    if (dependency != null)
                    {
                        result.Dependencies.Add(dependency);
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IExternalReferenceResource FindReference(XElement extReferenceElement,
            LibraryDco libraryDco,
            IExternalReferenceDefinition externalReferenceDefinition)
        {
            IExternalReferenceResource reference = null;
            var referenceName = extReferenceElement.OptionalAttribute("Reference");
            // An absent or empty attribute skips the lookup and returns null; otherwise the
            // resource is looked up by name within the owning library, with the definition passed
            // along as its owner.
            if (referenceName.IsNotEmpty())
            {
                reference = ExternalReferenceResourceService.Current.FindByName(referenceName, new LazyLibraryDefinition(libraryDco), externalReferenceDefinition);
            }

            return reference;
        }
    }
}
