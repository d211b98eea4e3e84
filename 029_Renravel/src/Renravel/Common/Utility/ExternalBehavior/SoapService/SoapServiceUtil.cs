/*
 * Parses a WSDL document held in a string into a SoapServiceInformation that holds the service's
 * name, target namespace, schema-derived entities and simple types, and SOAP methods. The public
 * entry point loads the description and gathers the inline schemas plus any schemas their external
 * references point to. It then makes two passes over one shared result object: first each schema's
 * top-level types and elements become entities and simple types, then each port type operation
 * with a SOAP 1.1 or 1.2 binding becomes a method whose inputs and outputs come from its messages.
 * Both passes write into the same entity and simple type collections, and later writes replace
 * earlier ones by name, so the order of calls shapes the final contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;

namespace Renravel.Common.Utility.ExternalBehavior.SoapService
{
    using Exception = System.Exception;
    /// <summary>
    /// Holds no state: every method works only on its arguments and on the SoapServiceInformation
    /// passed along, so calls for different documents share no data.
    /// </summary>
    public static class SoapServiceUtil
    {
        #region Public Methods and Operators

        /// <summary>
        /// Returns null when the text is not recognized as a WSDL document. Any exception from
        /// loading, schema fetching or the binding lookups is logged with the whole WSDL text as
        /// context and then rethrown unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SoapServiceInformation GetSoapServiceInformation(string wsdlContent)
        {
            try
            {
                ServiceDescription serviceDescription = LoadWsdl(wsdlContent);
                if (serviceDescription == null)
                {
                    return null;
                }

                SoapServiceInformation soapService = new SoapServiceInformation
                {
                    Name = GetServiceName(serviceDescription),
                    ServiceNamespace = GetServiceNamespace(serviceDescription)
                };

                // Inline schemas come first and externally loaded ones follow, so lookups where
                // the last match wins (FindSchemaComplexType) favor the external schemas.
                List<XmlSchema> schemas = GetAllSchemas(serviceDescription);

                // Simple types and schema entities are collected before the methods are built, and
                // the method pass can still add or replace entities for anonymous types it meets
                // inside message elements.
                GetSoapSimpleTypes(soapService, schemas);

                GetSoapEntities(soapService, serviceDescription, schemas);

                return soapService;
            }
            catch (Exception exception)
            {
                exception.LogException("getting web service information for " + wsdlContent);
                throw;
            }
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Wraps the string in an XmlReader that ignores DTDs rather than processing them, and
        /// reads the document only when ServiceDescription.CanRead accepts its root element;
        /// otherwise the result stays null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ServiceDescription LoadWsdl(string wsdlContent)
        {
            ServiceDescription result = null;

            using (StringReader wsdlStringReader = new StringReader(wsdlContent))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Ignore
                };

                XmlReader xmlReader = XmlReader.Create(wsdlStringReader, readerSettings);
                if (ServiceDescription.CanRead(xmlReader))
                {
                    result = ServiceDescription.Read(xmlReader);
                }
            }

            return result;
        }

        /// <summary>
        /// The location is parsed with the Uri constructor, so it has to be an absolute URI or an
        /// absolute file path. The stream is disposed after XmlSchema.Read, and passing no
        /// validation handler makes schema errors surface as exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static XmlSchema LoadXmlSchema(string url)
        {
            using (Stream xmlContent = GetXmlSchemaStream(new Uri(url)))
            {
                return XmlSchema.Read(xmlContent, null);
            }
        }

        /// <summary>
        /// File and UNC URIs are opened from disk using the text the Uri was built from; anything
        /// else is downloaded with a WebClient, and a WebException there is logged and becomes a
        /// null return.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Stream GetXmlSchemaStream(Uri uri)
        {
            Stream result;

            if (uri.IsFile || uri.IsUnc)
            {
                result = File.Open(uri.OriginalString, FileMode.Open);
            }
            else
            {
                WebClient webClient = new WebClient();

                try
                {
                    result = webClient.OpenRead(uri);
                }
                catch (WebException exception)
                {
                    exception.LogException("Failed to load WSDL: {0}", uri);
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the namespace bound to the prefix "tns" among the namespace declarations read
        /// with the WSDL; when no such prefix is declared, the default placeholder namespace is
        /// returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetServiceNamespace(ServiceDescription serviceDescription)
        {
            XmlQualifiedName namespaces = serviceDescription.Namespaces.ToArray().FirstOrDefault(currentXmlQualifiedName => currentXmlQualifiedName.Name == "tns");
            return namespaces != null ? namespaces.Namespace : "http://tempuri.org/";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<XmlSchema> GetAllSchemas(ServiceDescription serviceDescription)
        {
            List<XmlSchema> schemas = new List<XmlSchema>();
            schemas.AddRange(serviceDescription.Types.Schemas);
            schemas.AddRange(GetNestedSchemas(serviceDescription));
            return schemas;
        }

        /// <summary>
        /// Only the external references of the inline schemas are followed, and schemas loaded this
        /// way are not scanned again, so resolution goes one level deep.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<XmlSchema> GetNestedSchemas(ServiceDescription serviceDescription)
        {
            List<XmlSchema> result = new List<XmlSchema>();

            foreach (XmlSchema currentSchema in serviceDescription.Types.Schemas)
            {
                AddIncludedSchemasToSchemaList(ref result, currentSchema);
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddIncludedSchemasToSchemaList(ref List<XmlSchema> result, XmlSchema schema)
        {
            // XmlSchemaExternal covers include, import and redefine entries alike. An entry
            // without a schemaLocation is skipped, and two entries naming the same location load
            // it twice.
            foreach (XmlSchemaExternal import in schema.Includes)
            {
                if (!string.IsNullOrEmpty(import.SchemaLocation))
                {
                    XmlSchema includedSchema = LoadXmlSchema(import.SchemaLocation);
                    result.Add(includedSchema);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetSoapSimpleTypes(SoapServiceInformation soapService, IEnumerable<XmlSchema> schemas)
        {
            foreach (XmlSchema schema in schemas)
            {
                GetSoapSimpleTypesForSchema(soapService, schema);
            }
        }

        /// <summary>
        /// Makes three passes over the schema's top-level items. Named complex types become
        /// entities; named elements with an anonymous complex or simple type become an entity or
        /// simple type named after the element; named simple types become simple types. Because the
        /// simple-type pass runs last, a named simple type replaces an earlier simple type of the
        /// same name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetSoapSimpleTypesForSchema(SoapServiceInformation soapService, XmlSchema schema)
        {
            foreach (XmlSchemaComplexType complexType in schema.Items.OfType<XmlSchemaComplexType>())
            {
                // Complex types without a name can only be reached through elements, and the
                // element pass below handles them.
                if (!string.IsNullOrEmpty(complexType.Name))
                {
                    ExtractDataFromComplexType(soapService, complexType.Name, schema.TargetNamespace, complexType);
                }
            }

            foreach (XmlSchemaElement element in schema.Items.OfType<XmlSchemaElement>())
            {
                if (!string.IsNullOrEmpty(element.Name))
                {
                    XmlSchemaComplexType schemaType = element.SchemaType as XmlSchemaComplexType;
                    if (schemaType != null)
                    {
                        ExtractDataFromComplexType(soapService, element.Name, schema.TargetNamespace, schemaType);
                    }

                    XmlSchemaSimpleType simpleSchemaType = element.SchemaType as XmlSchemaSimpleType;
                    if (simpleSchemaType != null)
                    {
                        // An anonymous simple type takes the element's name, while a named one
                        // keeps its own.
                        if (simpleSchemaType.Name.IsEmpty())
                        {
                            ExtractDataFromSimpleType(soapService, simpleSchemaType, element.Name);
                        }
                        else
                        {
                            ExtractDataFromSimpleType(soapService, simpleSchemaType);
                        }
                    }
                }
            }

            foreach (XmlSchemaSimpleType type in schema.Items.OfType<XmlSchemaSimpleType>())
            {
                ExtractDataFromSimpleType(soapService, type);
            }
        }

        /// <summary>
        /// Can record the same name up to three times: first from the type's own particle and
        /// attributes with no base class, then from a complex or simple content extension with the
        /// base type's local name as parent. Each call goes through the replacement rule in
        /// ExtractDataFromSequenceParticle. For example, if the first pass finds no sequence and
        /// records zero properties, and an extension of Base adds three sequence elements, the
        /// empty entry is dropped and the one with BaseClass "Base" and three properties remains.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExtractDataFromComplexType(SoapServiceInformation soapService, string name, string targetNamespace, XmlSchemaComplexType schemaType)
        {
            ExtractDataFromSequenceParticle(soapService, name, targetNamespace, schemaType.IsAbstract, string.Empty, schemaType.Particle, schemaType.Attributes);

            XmlSchemaComplexContent schemaComplexContent = schemaType.ContentModel as XmlSchemaComplexContent;
            if (schemaComplexContent != null)
            {
                XmlSchemaComplexContentExtension schemaComplexContentExtension = schemaComplexContent.Content as XmlSchemaComplexContentExtension;
                if (schemaComplexContentExtension != null)
                {
                    ExtractDataFromSequenceParticle(soapService, name, targetNamespace, schemaType.IsAbstract, schemaComplexContentExtension.BaseTypeName.Name, schemaComplexContentExtension.Particle, schemaComplexContentExtension.Attributes);
                }
            }

            XmlSchemaSimpleContent schemaSimpleContent = schemaType.ContentModel as XmlSchemaSimpleContent;
            if (schemaSimpleContent != null)
            {
                XmlSchemaSimpleContentExtension simpleContentExtension = schemaSimpleContent.Content as XmlSchemaSimpleContentExtension;
                if (simpleContentExtension != null)
                {
                    // Simple content has no child elements, so only the extension's attributes
                    // become properties, and the base type name records what the text value
                    // derives from.
                    ExtractDataFromSequenceParticle(soapService, name, targetNamespace, schemaType.IsAbstract, simpleContentExtension.BaseTypeName.Name, null, simpleContentExtension.Attributes);
                }
            }
        }

        /// <summary>
        /// Builds one entity from the direct elements of a sequence particle plus the plain
        /// attributes, then swaps it into the service's entity set. The particle may be null or of
        /// another kind, in which case only attributes contribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExtractDataFromSequenceParticle(SoapServiceInformation soapService, string name, string targetNamespace, bool isAbstract, string parentName, XmlSchemaParticle schemaComplexType, XmlSchemaObjectCollection attributeList)
        {
            string nameToSave = name;
            string parentNameToSave = parentName;
            List<SoapProperty> properties = new List<SoapProperty>();

            XmlSchemaSequence particle = schemaComplexType as XmlSchemaSequence;
            if (particle != null)
            {
                GetPropertiesFromSequenceParticle(soapService, ref properties, particle, targetNamespace);
            }

            // Only XmlSchemaAttribute entries count; attribute group references in the same
            // collection are passed over.
            foreach (XmlSchemaAttribute attribute in attributeList.OfType<XmlSchemaAttribute>())
            {
                AddAttributeToProperties(ref properties, attribute);
            }

            SoapEntity soapEntity = new SoapEntity
            {
                Name = nameToSave,
                SoapProperties = properties,
                BaseClass = parentNameToSave,
                TargetNamespace = targetNamespace
            };

            // Every existing entity with the same name whose property count is not greater than
            // the new count is removed before the add. For example, an existing entry with two
            // properties is replaced by a new one with two or more, while an existing one with
            // five stays and the new entry is added next to it.
            soapService.SoapEntities.RemoveWhere(entity => entity.Name == nameToSave && !(entity.SoapProperties.Count > properties.Count));
            soapService.SoapEntities.Add(soapEntity);
        }

        /// <summary>
        /// An attribute given by ref takes the referenced local name as its type and, when it has
        /// no name of its own, as its name too. The property is marked nullable whenever use is
        /// anything other than required, and because no occurrence values are passed, both fall
        /// back to "0".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddAttributeToProperties(ref List<SoapProperty> properties, XmlSchemaAttribute attribute)
        {
            string name = attribute.Name;
            string schemaTypeName = attribute.SchemaTypeName.Name;
            
            if (attribute.RefName != null && !attribute.RefName.IsEmpty)
            {
                schemaTypeName = attribute.RefName.Name;
                
                if (name.IsEmpty())
                {
                    name = attribute.RefName.Name;
                }
            }

            AddPropertyToProperties(ref properties, name, schemaTypeName, null, null, attribute.Use != XmlSchemaUse.Required);
        }

        /// <summary>
        /// Delegates to the overload below, using the type's own name as the key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExtractDataFromSimpleType(SoapServiceInformation soapService, XmlSchemaSimpleType simpleType)
        {
            string name = simpleType.Name;
            ExtractDataFromSimpleType(soapService, simpleType, name);
        }

        /// <summary>
        /// Records a simple type under the given name, with the local name of its restriction base
        /// as Base. For a union, each inline member that is a restriction overwrites Base in turn:
        /// with inline members restricting xs:int and then xs:string, Base ends as "string".
        /// Members named only in memberTypes are not in BaseTypes and do not count, and list types
        /// leave Base unset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExtractDataFromSimpleType(SoapServiceInformation soapService, XmlSchemaSimpleType simpleType, string name)
        {
            SoapSimpleType soapSimpleType = new SoapSimpleType
            {
                Name = name
            };

            XmlSchemaSimpleTypeRestriction schemaSimpleTypeRestriction = simpleType.Content as XmlSchemaSimpleTypeRestriction;
            if (schemaSimpleTypeRestriction != null)
            {
                soapSimpleType.Base = schemaSimpleTypeRestriction.BaseTypeName.Name;
            }

            XmlSchemaSimpleTypeUnion schemaSimpleTypeUnion = simpleType.Content as XmlSchemaSimpleTypeUnion;
            if (schemaSimpleTypeUnion != null)
            {
                foreach (XmlSchemaSimpleType item in schemaSimpleTypeUnion.BaseTypes.OfType<XmlSchemaSimpleType>())
                {
                    XmlSchemaSimpleTypeRestriction restriction = item.Content as XmlSchemaSimpleTypeRestriction;
                    if (restriction != null)
                    {
                        soapSimpleType.Base = restriction.BaseTypeName.Name;
                    }
                }
            }
            
            // Any earlier simple type with the same name is removed first, so the most recent
            // definition wins.
            soapService.SoapSimpleTypes.RemoveWhere(entity => entity.Name == name);
            soapService.SoapSimpleTypes.Add(soapSimpleType);
        }

        /// <summary>
        /// Visits every operation of every port type; the port type's name is what ties an
        /// operation to its binding.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetSoapEntities(SoapServiceInformation soapService, ServiceDescription serviceDescription, List<XmlSchema> schemas)
        {
            foreach (PortType port in serviceDescription.PortTypes)
            {
                GetSoapEntitiesForPort(soapService, serviceDescription, schemas, port);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetSoapEntitiesForPort(SoapServiceInformation soapService, ServiceDescription serviceDescription, List<XmlSchema> schemas, PortType port)
        {
            string name = port.Name;

            foreach (Operation operation in port.Operations)
            {
                GetSoapEntitiesForOperation(soapService, serviceDescription, schemas, operation, name);
            }
        }

        /// <summary>
        /// A SOAP 1.1 binding for the port type is preferred, and a SOAP 1.2 binding is sought only
        /// when there is none. Operations with neither kind add no method, so the "SOAP12" label
        /// set beside the second lookup is used only when that lookup found a binding.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetSoapEntitiesForOperation(SoapServiceInformation soapService, ServiceDescription serviceDescription, List<XmlSchema> schemas, Operation operation, string name)
        {
            string soapVersion = "SOAP11";

            Binding binding = FindBindingByTypeName(serviceDescription, name, typeof(System.Web.Services.Description.SoapBinding));
            if (binding == null)
            {
                binding = FindBindingByTypeName(serviceDescription, name, typeof(System.Web.Services.Description.Soap12Binding));
                soapVersion = "SOAP12";
            }

            if (binding != null)
            {
                // The action comes from the input message's Action attribute or, failing that, the
                // binding's soapAction; the reply action falls back to "*".
                string bindingSoapAction = GetActionFromOperation(operation, binding);
                string bindingReplyAction = GetReplyActionFromOperation(operation);

                string defaultAddress = GetDefaultAddressFromServiceDescription(serviceDescription, binding);

                // Reading inputs and outputs can also register entities and simple types for
                // anonymous types found inside the message elements.
                List<SoapProperty> inputs = GetSoapPropertiesListForMessage(soapService, serviceDescription, schemas, operation);
                List<SoapProperty> outputs = GetSoapPropertiesListForMessageResult(soapService, serviceDescription, schemas, operation);

                // Style and use are read from the binding operation of the same name. These
                // lookups throw when the binding lacks that operation or its SOAP operation or
                // body extension.
                string operationStyle = GetBindingStyleFromBinding(binding, operation.Name);
                string operationUse = GetBindingUseFromBinding(binding, operation.Name);

                SoapMethod method = new SoapMethod
                {
                    Name = operation.Name,
                    SoapVersion = soapVersion,
                    Action = bindingSoapAction,
                    ReplyAction = bindingReplyAction,
                    Inputs = inputs,
                    Outputs = outputs,
                    ConfigurationName = binding.Name,
                    DefaultAddress = defaultAddress,
                    OperationStyle = operationStyle,
                    OperationUse = operationUse
                };

                soapService.SoapMethods.Add(method);
            }
        }

        /// <summary>
        /// Soap12BodyBinding derives from SoapBodyBinding, so OfType finds the input body extension
        /// under both SOAP versions; the enum value becomes its name, such as "Literal" or
        /// "Encoded".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetBindingUseFromBinding(Binding binding, string operationName)
        {
            return Convert.ToString(GetBindingOperationFromBinding(binding, operationName).Input.Extensions.OfType<SoapBodyBinding>().First().Use);
        }

        /// <summary>
        /// Soap12OperationBinding likewise derives from SoapOperationBinding; the style becomes
        /// text such as "Document" or "Rpc".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetBindingStyleFromBinding(Binding binding, string operationName)
        {
            return Convert.ToString(GetBindingOperationFromBinding(binding, operationName).Extensions.OfType<SoapOperationBinding>().First().Style);
        }

        /// <summary>
        /// Matches bindings whose type attribute has the port type's local name, ignoring
        /// namespaces, and requires an extension whose exact runtime type equals the requested one.
        /// The exact comparison keeps a SOAP 1.2 binding from matching a SOAP 1.1 request even
        /// though its class derives from SoapBinding. When several bindings qualify, the last one
        /// in document order is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Binding FindBindingByTypeName(ServiceDescription serviceDescription, string name, Type type)
        {
            Binding matchingBinding = null;
            foreach (Binding binding in serviceDescription.Bindings.OfType<Binding>().Where(binding => binding.Type.Name == name))
            {
                foreach (object t in binding.Extensions)
                {
                    if (t.GetType() == type)
                    {
                        matchingBinding = binding;
                    }                        
                }
            }

            return matchingBinding;
        }

        /// <summary>
        /// Takes the name of the first service element; a document with no service element makes
        /// the indexer throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetServiceName(ServiceDescription serviceDescription)
        {
            return serviceDescription.Services[0].Name;
        }

        /// <summary>
        /// An Action attribute on the input message, matched by local name in any namespace, takes
        /// priority over the soapAction of the matching binding operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetActionFromOperation(Operation operation, Binding binding)
        {
            string action = GetActionFromMessageInformation(operation.Messages.Input.ExtensibleAttributes);
            if (string.IsNullOrEmpty(action))
            {
                action = GetBindingOperationFromBinding(binding, operation.Name).Extensions.OfType<SoapOperationBinding>().First().SoapAction;
            }

            return action;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetReplyActionFromOperation(Operation operation)
        {
            string result = GetActionFromMessageInformation(operation.Messages.Output.ExtensibleAttributes);
            if (string.IsNullOrEmpty(result))
            {
                result = "*";
            }
            return result;
        }

        /// <summary>
        /// Returns the value of the first extensible attribute whose local name is "Action", or
        /// null when there are no attributes or none match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetActionFromMessageInformation(IEnumerable<XmlAttribute> extensibleAttributes)
        {
            string result = null;

            if (extensibleAttributes != null)
            {
                XmlAttribute xmlAttribute = extensibleAttributes.FirstOrDefault(xmlAttribute2 => xmlAttribute2.LocalName == "Action");
                if (xmlAttribute != null)
                {
                    result = xmlAttribute.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Binding operations are matched to port type operations by name alone, and First throws
        /// when none matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static OperationBinding GetBindingOperationFromBinding(Binding binding, string name)
        {
            return binding.Operations.OfType<OperationBinding>().First(bindingOperation => bindingOperation.Name == name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<SoapProperty> GetSoapPropertiesListForMessage(SoapServiceInformation soapService, ServiceDescription serviceDescription, List<XmlSchema> schemas, Operation operation)
        {
            string messageName = operation.Messages.Input.Message.Name;


            return GetSoapPropertiesList(soapService, serviceDescription, schemas, messageName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<SoapProperty> GetSoapPropertiesListForMessageResult(SoapServiceInformation soapService, ServiceDescription serviceDescription, List<XmlSchema> schemas, Operation operation)
        {
            string messageName = operation.Messages.Output.Message.Name;


            return GetSoapPropertiesList(soapService, serviceDescription, schemas, messageName);
        }

        /// <summary>
        /// The message is found by name in the WSDL's messages. A part with a type attribute
        /// becomes one non-nullable property typed by that local name, while a part with an element
        /// attribute is expanded into the child elements of that element's complex type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<SoapProperty> GetSoapPropertiesList(SoapServiceInformation soapService, ServiceDescription serviceDescription, List<XmlSchema> schemas, string messageName)
        {
            List<SoapProperty> result = new List<SoapProperty>();

            foreach (MessagePart messagePart in serviceDescription.Messages[messageName].Parts.OfType<MessagePart>())
            {
                if (messagePart.Element.IsEmpty)
                {
                    AddPropertyToProperties(ref result, messagePart.Name, messagePart.Type.Name, null, null, false);
                }
                else
                {
                    GetPropertiesFromSchemaElement(soapService, ref result, schemas, messagePart.Element.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Every schema that declares a top-level element with that local name contributes its
        /// properties, so a name found in two schemas adds both sets to the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetPropertiesFromSchemaElement(SoapServiceInformation soapService, ref List<SoapProperty> properties, List<XmlSchema> schemas, string name)
        {
            foreach (XmlSchema schema in schemas)
            {
                GetPropertiesFromSchemaElementFromSchema(soapService, ref properties, schema, name, schemas);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetPropertiesFromSchemaElementFromSchema(SoapServiceInformation soapService, ref List<SoapProperty> properties, XmlSchema schema, string name, List<XmlSchema> schemas)
        {
            XmlSchemaElement xmlSchemaElement = schema.Items.OfType<XmlSchemaElement>().FirstOrDefault(element => element.Name == name);
            if (xmlSchemaElement != null)
            {
                GetPropertiesFromSchemaComplexType(soapService, ref properties, xmlSchemaElement, schemas, schema.TargetNamespace);
            }
        }

        /// <summary>
        /// An element with an inline type uses that type; otherwise its type is looked up by local
        /// name across all schemas. Elements of a simple or built-in type, or whose type is not
        /// found, add nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetPropertiesFromSchemaComplexType(SoapServiceInformation soapService, ref List<SoapProperty> properties, XmlSchemaElement xmlSchemaElement, List<XmlSchema> schemas, string currentNamespace)
        {
            XmlSchemaType schemaType = xmlSchemaElement.SchemaType;
            if (xmlSchemaElement.SchemaType == null)
            {
                schemaType = FindSchemaComplexType(schemas, xmlSchemaElement.SchemaTypeName.Name);
            }

            XmlSchemaComplexType schemaComplexType = schemaType as XmlSchemaComplexType;
            if (schemaComplexType != null)
            {
                ProcessSchemaComplexType(soapService, ref properties, schemaComplexType, currentNamespace);
            }
        }

        /// <summary>
        /// The last complex type with the given local name across all schemas wins. Namespaces are
        /// not compared, and null comes back when nothing matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static XmlSchemaComplexType FindSchemaComplexType(List<XmlSchema> schemas, string name)
        {
            XmlSchemaComplexType result = null;
            foreach (XmlSchema schema in schemas)
            {
                foreach (XmlSchemaComplexType type in schema.Items.OfType<XmlSchemaComplexType>())
                {
                    if (type.Name == name)
                    {
                        result = type;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only a sequence is read, so types built on all, choice or a content-model extension add
        /// no properties on this path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ProcessSchemaComplexType(SoapServiceInformation soapService, ref List<SoapProperty> properties, XmlSchemaComplexType schemaComplexType, string currentNamespace)
        {
            XmlSchemaSequence complexTypeParticle = schemaComplexType.Particle as XmlSchemaSequence;
            if (complexTypeParticle != null)
            {
                GetPropertiesFromSequenceParticle(soapService, ref properties, complexTypeParticle, currentNamespace);
            }
        }

        /// <summary>
        /// Walks only the direct element children of the sequence, skipping nested sequences,
        /// choices, groups and wildcards, and adds one property per element in document order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetPropertiesFromSequenceParticle(SoapServiceInformation soapService, ref List<SoapProperty> properties, XmlSchemaSequence xmlSchemaSequence, string currentNamespace)
        {
            foreach (XmlSchemaObject schemaObject in xmlSchemaSequence.Items)
            {
                XmlSchemaElement element = schemaObject as XmlSchemaElement;
                if (element != null)
                {
                    string name = element.Name;
                    string schemaTypeName = element.SchemaTypeName.Name;
                    
                    // With a ref, the referenced element's local name becomes the type, and also
                    // the name when the element has none.
                    if (element.RefName != null && !element.RefName.IsEmpty)
                    {
                        schemaTypeName = element.RefName.Name;
                        
                        if (name.IsEmpty())
                        {
                            name = element.RefName.Name;
                        }
                    }

                    // An anonymous complex type is registered as an entity named after the
                    // element, in the namespace of the enclosing schema, and that name is used as
                    // the property's type when no type name was set.
                    XmlSchemaComplexType schemaType = element.SchemaType as XmlSchemaComplexType;
                    if (schemaType != null)
                    {
                        if (schemaTypeName.IsEmpty())
                        {
                            schemaTypeName = name;
                        }

                        ExtractDataFromComplexType(soapService, name, currentNamespace, schemaType);
                    }

                    XmlSchemaSimpleType simpleSchemaType = element.SchemaType as XmlSchemaSimpleType;
                    // An anonymous simple type is registered only when the element has no type
                    // name of its own; an unnamed one takes the element's name, as in the
                    // top-level pass.
                    if (simpleSchemaType != null && schemaTypeName.IsEmpty())
                    {
                        if (simpleSchemaType.Name.IsEmpty())
                        {
                            schemaTypeName = name;
                            ExtractDataFromSimpleType(soapService, simpleSchemaType, name);
                        }
                        else
                        {
                            schemaTypeName = simpleSchemaType.Name;
                            ExtractDataFromSimpleType(soapService, simpleSchemaType);
                        }
                    }

                    // MinOccursString and MaxOccursString hold the raw attribute text or null. For
                    // example, an element with maxOccurs="unbounded" and no minOccurs is stored
                    // with minimum "0" from the fallback below and maximum "unbounded".
                    AddPropertyToProperties(ref properties, name, schemaTypeName, element.MinOccursString, element.MaxOccursString, element.IsNillable);
                }
            }
        }

        /// <summary>
        /// Absent occurrence values are stored as "0", so a stored "0" does not tell an explicit
        /// zero apart from an omitted attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddPropertyToProperties(ref List<SoapProperty> properties, string name, string type, string minOccurs, string maxOccurs, bool isNillable)
        {
            properties.Add(new SoapProperty
            {
                Name = name,
                VariableName = name.ToStandardVariableName(),
                Type = type,
                MinimumOccurrences = minOccurs ?? "0",
                MaximumOccurrences = maxOccurs ?? "0",
                IsNullable = isNillable
            });
        }

        /// <summary>
        /// Picks the first service that has a port whose binding has this binding's local name,
        /// then reads that port's SOAP address location. Soap12AddressBinding derives from
        /// SoapAddressBinding, so both versions match, and a missing service, port or address makes
        /// First throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetDefaultAddressFromServiceDescription(ServiceDescription serviceDescription, Binding binding)
        {
            return serviceDescription.Services
                .OfType<Service>()
                .First(serviceMatch => serviceMatch.Ports.OfType<Port>()
                    .Any(port => port.Binding.Name == binding.Name))
                .Ports.OfType<Port>()
                .First(port => port.Binding.Name == binding.Name)
                .Extensions.OfType<SoapAddressBinding>().First().Location;
        }

        #endregion
    }
}
