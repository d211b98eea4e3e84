/*
 * Converts a REST service reference definition to and from an XML document whose root element is
 * RestServiceReference. Serialize writes the Id, the Name, an optional NamespaceExtension and an
 * optional Description, then adds tags, security definitions and service addresses. Deserialize
 * reads these sections back in the same order. Tags and addresses go through inherited helpers,
 * while security definitions are handled here. Basic passwords and API keys are held as
 * SecureString in memory and stored encrypted in the XML with Settings.Current.DefaultKey in both
 * directions. Both public methods log any exception with a context message and rethrow it.
 */
using System;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Encryption;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Configuration;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.WebService
{
    public class RestServiceReferenceDefinitionXmlSerializer : ServiceReferenceDefinitionXmlSerializer, IRestServiceReferenceDefinitionXmlSerializer
    {
        /// <summary>
        /// libraryDco is passed to the definition itself and also wrapped in a
        /// LazyLibraryDefinition for its NamespaceInfo. If RequiredElement yields null instead of
        /// throwing, no definition is built and the method returns null.
        /// </summary>
        public IRestServiceReferenceDefinition Deserialize(XDocument modelDefinitionXml, LibraryDco libraryDco)
        {
            try
            {
                RestServiceReferenceDefinition restServiceReferenceDefinition = null;

                XElement restServiceReferenceDefinitionElement = modelDefinitionXml.RequiredElement("RestServiceReference");
                
                if (restServiceReferenceDefinitionElement != null)
                {
                    // Id must be present and must parse as an Identifier, while Name and
                    // NamespaceExtension may be absent and arrive as whatever OptionalAttribute
                    // returns.
                    var restServiceReferenceId = Identifier.Parse(restServiceReferenceDefinitionElement.RequiredAttribute("Id"));
                    var name = restServiceReferenceDefinitionElement.OptionalAttribute("Name");
                    var namespaceInfo = new NamespaceInfo(restServiceReferenceDefinitionElement.OptionalAttribute("NamespaceExtension"), new LazyLibraryDefinition(libraryDco), ModelType.WebService);

                    restServiceReferenceDefinition = new RestServiceReferenceDefinition(name, restServiceReferenceId, libraryDco, namespaceInfo) {Description = restServiceReferenceDefinitionElement.OptionalElement<string>("Description")};
                    
                    // The definition object has to exist before these calls, because each helper
                    // adds to its collections instead of creating it.
                    DeserializeTags(restServiceReferenceDefinitionElement, restServiceReferenceDefinition);
                    DeserializeSecurityDefinitions(restServiceReferenceDefinitionElement, restServiceReferenceDefinition);
                    DeserializeServiceAddresses(restServiceReferenceDefinitionElement, restServiceReferenceDefinition, libraryDco);
                }

                return restServiceReferenceDefinition;
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the original exception with its stack trace, after it is
                // logged.
                ex.LogException("deserializing a rest service reference definition");
                throw;
            }
        }

        public XDocument Serialize(IRestServiceReferenceDefinition restServiceReferenceDefinition)
        {
            try
            {
                // The guard runs inside the try, so a null argument is logged through the catch
                // block before it propagates.
                Guard.NullArgument(restServiceReferenceDefinition, "restServiceReferenceDefinition");

                var restServiceReferenceDefinitionElement = new XElement("RestServiceReference");

                restServiceReferenceDefinitionElement.Add(new XAttribute("Id", restServiceReferenceDefinition.Id));
                // Name is written without a check, unlike NamespaceExtension and Description
                // below, which are left out when empty.
                restServiceReferenceDefinitionElement.Add(new XAttribute("Name", restServiceReferenceDefinition.Name));

                // The namespace is checked for null before its root is read, so a definition
                // without a namespace simply gets no NamespaceExtension attribute.
                if (restServiceReferenceDefinition.Namespace != null && restServiceReferenceDefinition.Namespace.NamespaceExtensionRoot.IsNotEmpty())
                {
                    restServiceReferenceDefinitionElement.Add(new XAttribute("NamespaceExtension", restServiceReferenceDefinition.Namespace.NamespaceExtensionRoot));
                }

                if (restServiceReferenceDefinition.Description.IsNotEmpty())
                {
                    restServiceReferenceDefinitionElement.Add(new XElement("Description", restServiceReferenceDefinition.Description));
                }

                SerializeTags(restServiceReferenceDefinition, restServiceReferenceDefinitionElement);
                SerializeSecurityDefinitions(restServiceReferenceDefinition, restServiceReferenceDefinitionElement);
                SerializeServiceAddresses(restServiceReferenceDefinition, restServiceReferenceDefinitionElement);

                return new XDocument(restServiceReferenceDefinitionElement);
            }
            catch (Exception ex)
            {
                ex.LogException("serializing Rest Service Reference [{0}]", restServiceReferenceDefinition);
                throw;
            }
        }

        /// <summary>
        /// The SecurityDefinitions element is added only when there is at least one basic or API
        /// key definition. A reference with neither gets no empty element, and on read a missing
        /// element means no definitions are added.
        /// </summary>
        private void SerializeSecurityDefinitions(IRestServiceReferenceDefinition restServiceReferenceDefinition, XElement restServiceReferenceDefinitionElement)
        {
            if (restServiceReferenceDefinition.BasicSecurityDefinitions.IsNotEmpty() || restServiceReferenceDefinition.ApiKeySecurityDefinitions.IsNotEmpty())
            {
                var securityDefinitionsElement = new XElement("SecurityDefinitions");

                foreach (var definition in restServiceReferenceDefinition.BasicSecurityDefinitions)
                {
                    // The definition name is stored as the element's text, not as an attribute,
                    // and Deserialize reads it back through e.Value.
                    var basicSecurityDefinitionElement = new XElement("BasicSecurityDefinition", definition.Name);
                    basicSecurityDefinitionElement.Add(new XAttribute("Id", definition.Id));

                    if (definition.ContractName.IsNotEmpty())
                    {
                        basicSecurityDefinitionElement.Add(new XAttribute("ContractName", definition.ContractName));
                    }

                    if (definition.Username.IsNotEmpty())
                    {
                        basicSecurityDefinitionElement.Add(new XAttribute("Username", definition.Username));
                    }

                    // A null or zero-length SecureString writes no Password attribute. Decrypt
                    // turns the missing attribute back into null, so an empty password is read
                    // back as null.
                    if ((definition.Password != null) && (definition.Password.Length > 0))
                    {
                        basicSecurityDefinitionElement.Add(new XAttribute("Password", Encrypt(definition.Password)));
                    }

                    securityDefinitionsElement.Add(basicSecurityDefinitionElement);
                }

                foreach (var definition in restServiceReferenceDefinition.ApiKeySecurityDefinitions)
                {
                    var apiKeySecurityDefinitionElement = new XElement("ApiKeySecurityDefinition", definition.Name);

                    if (definition.ContractName.IsNotEmpty())
                    {
                        apiKeySecurityDefinitionElement.Add(new XAttribute("ContractName", definition.ContractName));
                    }

                    apiKeySecurityDefinitionElement.Add(new XAttribute("Id", definition.Id));
                    // Location is always written, while ContractName, ParameterName and ApiKey
                    // are skipped when empty (a definition added in the API key dialog has no
                    // parameter name); on read, ParameterName is optional and Location falls back
                    // to Unknown.
                    apiKeySecurityDefinitionElement.Add(new XAttribute("Location", definition.Location));

                    if (definition.ParameterName.IsNotEmpty())
                    {
                        apiKeySecurityDefinitionElement.Add(new XAttribute("ParameterName", definition.ParameterName));
                    }

                    if ((definition.ApiKey != null) && (definition.ApiKey.Length > 0))
                    {
                        apiKeySecurityDefinitionElement.Add(new XAttribute("ApiKey", Encrypt(definition.ApiKey)));
                    }

                    securityDefinitionsElement.Add(apiKeySecurityDefinitionElement);
                }

                restServiceReferenceDefinitionElement.Add(securityDefinitionsElement);
            }
        }

        /// <summary>
        /// Parsed definitions are appended with AddRange to the collections already on the target,
        /// not put in place of them.
        /// </summary>
        private void DeserializeSecurityDefinitions(XElement restServiceReferenceDefinitionElement, RestServiceReferenceDefinition restServiceReferenceDefinition)
        {
            var securityDefinitionsElement = restServiceReferenceDefinitionElement.Element("SecurityDefinitions");
            if (securityDefinitionsElement != null)
            {
                var basicSecurityDefinitionElements = securityDefinitionsElement.Elements("BasicSecurityDefinition");
                if (basicSecurityDefinitionElements.IsNotEmpty())
                {
                    // Each BasicSecurityDefinition element becomes one definition. Id is required
                    // and parsed, so one element without a valid Id ends the whole Deserialize
                    // call with an exception.
                    restServiceReferenceDefinition.BasicSecurityDefinitions.AddRange(basicSecurityDefinitionElements.Select(e => new BasicSecurityDefinition(e.OptionalAttribute("ContractName"), e.Value, e.OptionalAttribute("Username"), Decrypt(e.OptionalAttribute("Password")), Identifier.Parse(e.RequiredAttribute("Id")))));
                }

                var apiKeySecurityDefinitionElements = securityDefinitionsElement.Elements("ApiKeySecurityDefinition");
                if (apiKeySecurityDefinitionElements.IsNotEmpty())
                {
                    // The element text becomes the name. Location is resolved by
                    // GetApiKeyLocationType, and the API key is decrypted the same way as a basic
                    // password.
                    restServiceReferenceDefinition.ApiKeySecurityDefinitions.AddRange(apiKeySecurityDefinitionElements.Select(e => new ApiKeySecurityDefinition(e.OptionalAttribute("ContractName"), e.Value, GetApiKeyLocationType(e), e.OptionalAttribute("ParameterName"), Decrypt(e.OptionalAttribute("ApiKey")), Identifier.Parse(e.RequiredAttribute("Id")))));
                }
            }
        }

        /// <summary>
        /// A missing or empty Location attribute leaves the result at ApiKeyLocationType.Unknown.
        /// Any other text is converted by name through ToEnum.
        /// </summary>
        private ApiKeyLocationType GetApiKeyLocationType(XElement element)
        {
            var apiKeyLocationTypeAttribute = element.OptionalAttribute("Location");
            var apiKeyLocationType = ApiKeyLocationType.Unknown;
            if (apiKeyLocationTypeAttribute.IsNotEmpty())
            {
                apiKeyLocationType = apiKeyLocationTypeAttribute.ToEnum<ApiKeyLocationType>();
            }

            return apiKeyLocationType;
        }

        /// <summary>
        /// The SecureString is first turned into a plain string so EncryptionUtil can encrypt it
        /// with the configured default key. Decrypt uses the same key to reverse this.
        /// </summary>
        private string Encrypt(SecureString value)
        {
            return EncryptionUtil.Encrypt(value.ConvertToUnsecureString(), Settings.Current.DefaultKey);
        }

        /// <summary>
        /// Null or empty input returns null rather than an empty SecureString. An absent Password
        /// or ApiKey attribute therefore leaves that property null on the rebuilt definition.
        /// </summary>
        private SecureString Decrypt(string value)
        {
            if (value.IsNullOrEmpty())
            {
                return null;
            }

            return EncryptionUtil.Decrypt(value, Settings.Current.DefaultKey).ConvertToSecureString();
        }
    }
}
