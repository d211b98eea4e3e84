/*
 * Converts SOAP service reference definitions to and from an XML document whose root element is
 * SoapServiceReference. The root holds Id and Name attributes, an optional NamespaceExtension
 * attribute and an optional Description element. Serialize and Deserialize mirror each other, so a
 * name written by one must match what the other reads. Tags and service addresses are handled on
 * both sides by helpers inherited from the base serializer. Both methods log any exception with
 * context and then rethrow it, so callers still see the failure.
 */
using System;
using System.Xml.Linq;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.WebService.SoapReference;

namespace MiriRa.WebService
{
    /// <summary>
    /// XML serializer for SOAP service reference definitions
    /// </summary>
    public class SoapServiceReferenceDefinitionXmlSerializer
        : ServiceReferenceDefinitionXmlSerializer, ISoapServiceReferenceDefinitionXmlSerializer
    {
        /// <summary>
        /// Serializes the specified <see cref="SoapServiceReferenceDefinition"/> to an XML DOM.
        /// </summary>
        /// <param name="soapServiceReferenceDefinition">The soap service reference definition that will be serialized.</param>
        /// <returns>XElement.</returns>
        public XDocument Serialize(ISoapServiceReferenceDefinition soapServiceReferenceDefinition)
        {
            try
            {
                // Rejects a null definition before any property is read; the resulting exception
                // is logged by the catch below and rethrown.
                Guard.NullArgument(soapServiceReferenceDefinition, nameof(soapServiceReferenceDefinition));

                var soapServiceReference = new XElement(@"SoapServiceReference");
                soapServiceReference.Add(new XAttribute(@"Id", soapServiceReferenceDefinition.Id));
                soapServiceReference.Add(new XAttribute(@"Name", soapServiceReferenceDefinition.Name));
                // The attribute is written only when a namespace exists and its extension root is
                // non-empty, so a definition without an extension gets no NamespaceExtension
                // attribute at all.
                if (soapServiceReferenceDefinition.Namespace != null &&
                    soapServiceReferenceDefinition.Namespace.NamespaceExtensionRoot.IsNotEmpty())
                {
                    soapServiceReference.Add(
                        new XAttribute(
                            @"NamespaceExtension",
                            soapServiceReferenceDefinition.Namespace.NamespaceExtensionRoot));
                }

                // Empty descriptions are left out of the XML entirely rather than written as an
                // empty element.
                if (soapServiceReferenceDefinition.Description.IsNotEmpty())
                {
                    soapServiceReference.Add(
                        new XElement(@"Description", soapServiceReferenceDefinition.Description));
                }

                // The base-class helpers append child content for tags and service addresses;
                // DeserializeTags and DeserializeServiceAddresses in Deserialize read that content
                // back.
                SerializeTags(soapServiceReferenceDefinition, soapServiceReference);
                SerializeServiceAddresses(soapServiceReferenceDefinition, soapServiceReference);

                return new XDocument(soapServiceReference);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(
                    ex, @"serializing Soap Service Reference [{0}]", soapServiceReferenceDefinition);
                throw;
            }
        }

        /// <summary>
        /// Deserializes the given XML DOM document into a <see cref="ISoapServiceReferenceDefinition"/>.
        /// </summary>
        /// <param name="modelDefinitionXml">The model definition XML that will be deserialized.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>A <see cref="ISoapServiceReferenceDefinition" />, if succeeded; otherwise returns <c>Null</c>.</returns>
        public ISoapServiceReferenceDefinition Deserialize(XDocument modelDefinitionXml, LibraryDco libraryDco)
        {
            try
            {
                // Stays null if no SoapServiceReference element is found, and that null is the
                // method's result; the service's loader skips null results instead of registering
                // them.
                SoapServiceReferenceDefinition soapServiceReferenceDefinition = null;
                var soapServiceReferenceElement = modelDefinitionXml.RequiredElement(@"SoapServiceReference");
                if (soapServiceReferenceElement != null)
                {
                    // The Id attribute is required and parsed into an Identifier, while Name and
                    // NamespaceExtension are read as optional values.
                    var definitionId = Identifier.Parse(
                        soapServiceReferenceElement.RequiredAttribute(@"Id"));
                    var soapServiceReferenceDefinitionName =
                        soapServiceReferenceElement.OptionalAttribute(@"Name");
                    // The namespace is bound to the owning library through a lazy wrapper around
                    // the library data carrier and is marked with the SOAP service reference model
                    // type.
                    var namespaceInfo =
                        new NamespaceInfo(
                            soapServiceReferenceElement.OptionalAttribute(@"NamespaceExtension"),
                            new LazyLibraryDefinition(libraryDco), ModelType.SoapServiceReference);

                    soapServiceReferenceDefinition = new SoapServiceReferenceDefinition(
                        soapServiceReferenceDefinitionName, definitionId,
                        libraryDco, namespaceInfo)
                    {
                        Description = soapServiceReferenceElement.OptionalElement<string>(@"Description")
                    };
                    DeserializeTags(soapServiceReferenceElement, soapServiceReferenceDefinition);
                    // Service addresses are deserialized with the same library data carrier as the
                    // definition itself.
                    DeserializeServiceAddresses(
                        soapServiceReferenceElement, soapServiceReferenceDefinition, libraryDco);
                }

                return soapServiceReferenceDefinition;
            }
            catch (Exception ex)
            {
                // Only a generic context is logged here, because no definition object may exist
                // yet when parsing fails.
                ExceptionLogger.LogException(ex, @"deserializing a soap service reference definition");
                throw;
            }
        }
    }
}
