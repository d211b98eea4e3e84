/*
 * Converts SOAP service process definitions to and from an XML document with a
 * ServiceProcessDefinition root, a WebService child, a Configuration element inside it, and an
 * Action element that holds the Inputs and Outputs parameter lists. Deserialize first resolves the
 * optional service reference, then builds the definition from required and optional attributes.
 * After that it fills in the service address reference, the input and output parameters and the
 * tags, in that order. Serialize writes the same nesting back and adds optional attributes only
 * when they have values. Parameter types and service references are looked up through the current
 * TypeDefinitionService and SoapServiceReferenceDefinitionService instances.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
   public class SoapServiceProcessDefinitionXmlSerializer
      : ModelDefinitionXmlSerializer, ISoapServiceProcessDefinitionXmlSerializer
   {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public ISoapServiceProcessDefinition Deserialize(XDocument serializedServiceProcessDefinition, LibraryDco libraryDco)
      {
         // This overload passes a null load context. An unknown ServiceReferenceId therefore
         // leaves ServiceReference null instead of creating a missing-reference entry.
         try
         {
            return Deserialize(serializedServiceProcessDefinition, libraryDco, null);
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "deserializing a restService process");

            // A bare throw rethrows the original exception with its stack trace after logging, so
            // callers still see the failure.
            throw;
         }
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public ISoapServiceProcessDefinition Deserialize(XDocument serializedServiceProcessDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
      {
         try
         {
            var serviceProcess = serializedServiceProcessDefinition.RequiredElement(XName.Get("ServiceProcessDefinition"));

            // ServiceProcessId and Name are required. Identifier.Parse turns the id text into the
            // definition's identity.
            var serviceProcessId = Identifier.Parse(serviceProcess.RequiredAttribute("ServiceProcessId"));
            var name = serviceProcess.RequiredAttribute("Name");
            // NamespaceExtension is optional. The library is wrapped in a LazyLibraryDefinition
            // and paired with the ServiceProcess model type.
            var namespaceInfo = new NamespaceInfo(serviceProcess.OptionalAttribute("NamespaceExtension"), new LazyLibraryDefinition(libraryDco), ModelType.ServiceProcess);
            var description = serviceProcess.OptionalAttribute("Description");

            // The reference must be resolved before construction so it can be set in the
            // initializer. LoadServiceAddressProcessReference reads it afterwards.
            var serviceReference = GetServiceReference(serviceProcess, libraryDco, modelLoadContext);

            XElement serviceElement = serviceProcess.RequiredElement("WebService");
            XElement configelement = serviceElement.RequiredElement("Configuration");

            var serviceName = configelement.RequiredAttribute("ServiceName");
            // When ServiceNamespace is absent, the default given here is used. Serialize always
            // writes the attribute, so a reloaded document keeps whatever value the definition
            // held.
            var serviceNamespace = configelement.OptionalAttribute<string>("ServiceNamespace", "http://tempuri.org/");
            var configurationName = configelement.RequiredAttribute("ConfigurationName");
            var defaultAddress = configelement.RequiredAttribute("DefaultAddress");
            var soapVersion = configelement.RequiredAttribute("SoapVersion");

            var actionelement = configelement.RequiredElement("Action");

            var method = actionelement.RequiredAttribute("Method");
            var action = actionelement.RequiredAttribute("Action");
            var replyAction= actionelement.RequiredAttribute("ReplyAction");
            // Style defaults to Document and Use defaults to Literal, so older documents without
            // these attributes still load. Serialize always emits both.
            var styleSelected = actionelement.OptionalAttribute<string>("Style", "Document");
            var useSelected = actionelement.OptionalAttribute<string>("Use", "Literal");

            var serviceProcessDefinition = new SoapServiceProcessDefinition(serviceProcessId, libraryDco)
            {
               Name = name,
               Namespace = namespaceInfo,
               Description = description,
               ServiceName = serviceName,
               ServiceReference = serviceReference,
               ServiceNamespace = serviceNamespace,
               ConfigurationName = configurationName,
               Method = method,
               Action = action,
               ReplyAction = replyAction,
               DefaultAddress = defaultAddress,
               SoapVersion = soapVersion,
               OperationStyle = styleSelected,
               OperationUse = useSelected
            };

            // This has to run after the object exists, because it checks ServiceReference. A
            // ServiceAddressId with no resolved service reference is dropped.
            LoadServiceAddressProcessReference(serviceProcessDefinition, serviceElement);

            // Parameter lists are read from the Action element, not from Configuration, which
            // mirrors where Serialize places them.
            LoadSoapServiceParameters(serviceProcessDefinition.InputParameters, "Inputs", "Input", actionelement);
            LoadSoapServiceParameters(serviceProcessDefinition.OutputParameters, "Outputs", "Output", actionelement);

            DeserializeTags(serviceProcess, serviceProcessDefinition);

            return serviceProcessDefinition;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "deserializing a service process");

            throw;
         }
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void LoadServiceAddressProcessReference(SoapServiceProcessDefinition serviceProcessDefinition, XElement webServiceElement)
      {
         // The address reference is tied to a service reference. If there is none, any
         // ServiceAddressId attribute is ignored.
         if (serviceProcessDefinition.ServiceReference != null)
         {
            string serviceAddressProcessIdAsString = webServiceElement.OptionalAttribute<string>("ServiceAddressId");
            // An absent or empty attribute leaves ServiceAddressProcessReference unset instead of
            // failing in Identifier.Parse.
            if (!string.IsNullOrEmpty(serviceAddressProcessIdAsString))
            {
               var serviceAddressProcessId = Identifier.Parse(serviceAddressProcessIdAsString);
               serviceProcessDefinition.ServiceAddressProcessReference = new ServiceAddressProcessReference(serviceAddressProcessId, serviceProcessDefinition);
            }
         }
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void LoadSoapServiceParameters(SoapServiceProcessParameterCollection soapServiceProcessParameterCollection, string collectionName, string collectionChildName, XElement actionelement)
      {
         // A missing Inputs or Outputs element is accepted and leaves the target collection as it
         // was. Serialize omits these elements for empty collections.
         var inputElement = actionelement.Element(XName.Get(collectionName));
         if (inputElement != null)
         {
            foreach (var inputelem in inputElement.Elements(XName.Get(collectionChildName)))
            {
               var soapParametername = inputelem.RequiredAttribute("Name");
               var soapParameterContractName = inputelem.OptionalAttribute("ContractName");
               var soapParameterContractType = inputelem.OptionalAttribute("ContractType");
               // DataType is required and must parse as an identifier. It is resolved to a type
               // definition on the next line.
               var soapParameterType = Identifier.Parse(inputelem.RequiredAttribute("DataType"));

               ITypeDefinition type = RetrieveOrCreateMissingType(soapParameterType);

               // An absent Classification yields an empty string, so the variable stays
               // VariableClassificationType.None. Any other text is converted by ToEnum.
               var classification = inputelem.OptionalAttribute<string>("Classification", string.Empty);
               var variableClassification = VariableClassificationType.None;

               if (!string.IsNullOrEmpty(classification))
               {
                  variableClassification = classification.ToEnum<VariableClassificationType>();
               }

               string parameterIdAsString = inputelem.OptionalAttribute("ParameterId");
               // An Input without a ParameterId gets a fresh GuidIdentifier. Loading the same
               // document twice therefore gives different ids until it is saved again with the id
               // written out.
               Identifier parameterId = parameterIdAsString.IsNotEmpty() ? Identifier.Parse(parameterIdAsString) : GuidIdentifier.NewGuid;

               soapServiceProcessParameterCollection.Add(soapParametername, soapParameterContractName, soapParameterContractType, type, parameterId, variableClassification);
            }
         }
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private ITypeDefinition RetrieveOrCreateMissingType(Identifier soapParameterType)
      {
         // An unknown type id does not abort loading. It falls back to CreateMissingType with the
         // same identifier, so the parameter keeps a reference to the unresolved id.
         ITypeDefinition type = TypeDefinitionService.Current.FindById(soapParameterType);
         return type ?? TypeDefinitionService.Current.CreateMissingType(soapParameterType);
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public XDocument Serialize(ISoapServiceProcessDefinition serviceProcessDefinition)
      {
         try
         {
            // Id and Name are always written. Namespace extension, service reference and
            // description are added only when present, matching the optional reads in Deserialize.
            var serviceProcessElement = new XElement("ServiceProcessDefinition",
                                                     new XAttribute("ServiceProcessId", serviceProcessDefinition.Id),
                                                     new XAttribute("Name", serviceProcessDefinition.Name));
            if ((serviceProcessDefinition.Namespace != null) && serviceProcessDefinition.Namespace.NamespaceExtensionRoot.IsNotEmpty())
            {
               serviceProcessElement.Add(new XAttribute("NamespaceExtension", serviceProcessDefinition.Namespace.NamespaceExtensionRoot));
            }

            if (serviceProcessDefinition.ServiceReference != null)
            {
               serviceProcessElement.Add(new XAttribute("ServiceReferenceId", serviceProcessDefinition.ServiceReference.Id));
            }

            if (serviceProcessDefinition.Description.IsNotEmpty())
            {
               serviceProcessElement.Add(new XAttribute("Description", serviceProcessDefinition.Description));
            }

            // The Action element is created first, and while it has no parent it is attached by
            // reference. Configuration therefore holds this same instance, and the Inputs and
            // Outputs added to actionElement later still appear in the final tree.
            XElement actionElement = new XElement("Action", new XAttribute("Method", serviceProcessDefinition.Method), new XAttribute("ReplyAction", serviceProcessDefinition.ReplyAction), new XAttribute("Action", serviceProcessDefinition.Action), new XAttribute("Style", serviceProcessDefinition.OperationStyle), new XAttribute("Use", serviceProcessDefinition.OperationUse));
            XElement configElement = new XElement("Configuration", new XAttribute("ServiceName", serviceProcessDefinition.ServiceName), new XAttribute("ServiceNamespace", serviceProcessDefinition.ServiceNamespace), new XAttribute("ConfigurationName", serviceProcessDefinition.ConfigurationName), new XAttribute("DefaultAddress", serviceProcessDefinition.DefaultAddress), new XAttribute("SoapVersion", serviceProcessDefinition.SoapVersion), actionElement);
            XElement serviceElement = new XElement("WebService", configElement);

            // ServiceAddressId goes on the WebService element, which is where
            // LoadServiceAddressProcessReference reads it.
            if (serviceProcessDefinition.ServiceAddressProcessReference != null)
            {
               serviceElement.Add(new XAttribute("ServiceAddressId", serviceProcessDefinition.ServiceAddressProcessReference.ServiceAddressId));
            }

            serviceProcessElement.Add(serviceElement);

            // This must run after actionElement is built. Parameters are appended directly to the
            // Action element already placed in the tree.
            SerializeSoapServiceParameters(serviceProcessDefinition.InputParameters, "Inputs", "Input", actionElement);
            SerializeSoapServiceParameters(serviceProcessDefinition.OutputParameters, "Outputs", "Output", actionElement);

            SerializeTags(serviceProcessDefinition, serviceProcessElement);

            return new XDocument(serviceProcessElement);
         }
         catch (Exception ex)
         {
            // QualifiedName and Id identify the definition in the log before the exception is
            // rethrown unchanged.
            ExceptionLogger.LogException(ex, "serializing service process [Name: [{0}], ID: [{1}]]", serviceProcessDefinition.QualifiedName, serviceProcessDefinition.Id);

            throw;
         }
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void SerializeSoapServiceParameters(SoapServiceProcessParameterCollection soapServiceProcessParameterCollection, string collectionName, string collectionChildName, XElement actionElement)
      {
         // An empty collection produces no container element. A collection whose parameters all
         // lack a DataType still produces an empty container.
         if (soapServiceProcessParameterCollection.Any())
         {
            XElement inputElement = new XElement(collectionName);
            actionElement.Add(inputElement);

            // Parameters with a null DataType are skipped, because DataType.Id is needed for the
            // required DataType attribute. Such parameters are lost on a round trip.
            foreach (var currentParameter in soapServiceProcessParameterCollection.Where(currentParameter => currentParameter.DataType != null))
            {
               // A null ContractName or ContractType is written as an empty attribute rather than
               // omitted, so every Input or Output element carries all four attributes.
               var soapParameterElement = new XElement(collectionChildName, new XAttribute("Name", currentParameter.Name), new XAttribute("ContractName", currentParameter.ContractName ?? string.Empty), new XAttribute("ContractType", currentParameter.ContractType ?? string.Empty), new XAttribute("DataType", currentParameter.DataType.Id));

               if (currentParameter.Id != null)
               {
                  // ParameterId is written so the id kept on load survives the next save. Without
                  // it, each load would assign a new GUID.
                  soapParameterElement.SetAttributeValue("ParameterId", currentParameter.Id);
               }

               if (currentParameter.Classification != VariableClassificationType.None)
               {
                  // None is not written, which matches the load path treating a missing
                  // Classification as None. Other values are written as the enum's text.
                  soapParameterElement.SetAttributeValue("Classification", currentParameter.Classification);
               }

               inputElement.Add(soapParameterElement);
            }
         }
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private IServiceReferenceDefinition GetServiceReference(XElement serviceProcess, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
      {
         // The method returns null when ServiceReferenceId is absent or empty, and also when it is
         // unknown and no load context was given.
         IServiceReferenceDefinition serviceReference = null;
         string serviceReferenceIdAsString = serviceProcess.OptionalAttribute("ServiceReferenceId");
         if (serviceReferenceIdAsString.IsNotEmpty())
         {
            Identifier serviceProcessReferenceId = Identifier.Parse(serviceReferenceIdAsString);
            serviceReference = SoapServiceReferenceDefinitionService.Current.FindById(serviceProcessReferenceId);

            // A missing-reference entry is created only when a load context is present. The
            // two-argument Deserialize passes null, so it never takes this branch.
            if ((serviceReference == null) && modelLoadContext != null)
            {
               // maybe missing service reference
               serviceReference = SoapServiceReferenceDefinitionService.Current.CreateMissingSoapServiceReference(serviceProcessReferenceId, libraryDco);
            }
         }

         return serviceReference;
      }
   }
}
