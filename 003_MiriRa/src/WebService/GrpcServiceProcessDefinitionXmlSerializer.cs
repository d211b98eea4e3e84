/*
 * Converts a gRPC service process definition to and from an XML document with a fixed nesting: the
 * definition element holds the web-service element, which holds the service element, which holds
 * the method element, which holds the input and output parameter lists. Deserialize reads the root
 * attributes and the optional service reference, builds the definition, and then attaches the
 * address reference, the parameters and the tags. Serialize writes the same shape back. Each
 * public method logs any exception and rethrows it. Unknown data types, and unknown service
 * references when a load context is given, are replaced by objects from the services'
 * CreateMissing methods.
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

namespace MiriRa.WebService
{
	/// <summary>
	/// The XML layout written here must mirror what Deserialize reads, so a change to an element or
	/// attribute name has to be made on both sides.
	/// </summary>
	public class GrpcServiceProcessDefinitionXmlSerializer : ModelDefinitionXmlSerializer, IGrpcServiceProcessDefinitionXmlSerializer
	{
		#region public Methods

		/// <summary>
		/// Passes a null load context, so a service reference id that cannot be found leaves
		/// ServiceReference null. With no reference, any service address id in the XML is ignored.
		/// </summary>
		public IGrpcServiceProcessDefinition Deserialize(XDocument serializedServiceProcessDefinition, LibraryDco libraryDco)
		{
			try
			{
				return Deserialize(serializedServiceProcessDefinition, libraryDco, null);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "deserializing a restService process");
				// The inner overload has already logged the same exception, so a failure through
				// this entry point is logged twice before it propagates.
				throw;
			}
		}

		public IGrpcServiceProcessDefinition Deserialize(XDocument serializedServiceProcessDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
		{
			try
			{
				var serviceProcessDefinitionElement = serializedServiceProcessDefinition.RequiredElement(XmlConstants.ElementName_ServiceProcessDefinition);
				var serviceProcessId = Identifier.Parse(serviceProcessDefinitionElement.RequiredAttribute(XmlConstants.AttributeName_ServiceProcessId));
				string serviceProcessName = serviceProcessDefinitionElement.RequiredAttribute(XmlConstants.AttributeName_Name);
				// The namespace takes the optional extension attribute, wraps the library so it is
				// resolved lazily, and always uses the gRPC service reference process model type.
				var nsi = new NamespaceInfo(serviceProcessDefinitionElement.OptionalAttribute(XmlConstants.AttributeName_NamespaceExtension), new LazyLibraryDefinition(libraryDco), ModelType.GrpcServiceReferenceProcess);
				string description = serviceProcessDefinitionElement.OptionalAttribute(XmlConstants.AttributeName_Description);
				var serviceReference = DeserializeServiceReference(serviceProcessDefinitionElement, libraryDco, modelLoadContext);
				var webServiceElement = serviceProcessDefinitionElement.RequiredElement(XmlConstants.ElementName_WebService);
				var serviceElement = webServiceElement.RequiredElement(XmlConstants.ElementName_Service);
				string serviceName = serviceElement.RequiredAttribute(XmlConstants.AttributeName_ServiceName);
				string grpcServiceName = serviceElement.RequiredAttribute(XmlConstants.AttributeName_GrpcServiceName);
				// Falls back to a fixed default namespace when the attribute is absent. Serialize
				// always writes this attribute, so after one save and load the default becomes
				// explicit in the XML.
				string wsdlNameSpace = serviceElement.OptionalAttribute<string>(XmlConstants.AttributeName_ServiceNamespace, "http://tempuri.org/");
				string defaultAddress = serviceElement.RequiredAttribute(XmlConstants.AttributeName_DefaultAddress);

				var methodElement = serviceElement.RequiredElement(XmlConstants.ElementName_Method);
				string methodName = methodElement.RequiredAttribute(XmlConstants.AttributeName_MethodName);

				// Read as a child element, not an attribute, to match Serialize. Serialize writes
				// the element only when the flag is true, so an absent element stands for false.
				bool isRenravelWebService = serviceProcessDefinitionElement.OptionalElement<bool>(XmlConstants.AttributeName_IsRenravelWebService);
				var restServiceProcessDefinition = new GrpcServiceProcessDefinition(serviceProcessId, libraryDco)
				{
					Name = serviceProcessName,
					Namespace = nsi,
					Description = description,
					ServiceName = serviceName,
					GrpcServiceName = grpcServiceName,
					ServiceReference = serviceReference,
					ServiceNamespace = wsdlNameSpace,
					Method = methodName,
					DefaultAddress = defaultAddress,
					IsRenravelWebService = isRenravelWebService,
				};

				// Must run after the definition is built, because it checks the ServiceReference
				// set above. It receives the web-service element because that is where Serialize
				// puts the address id.
				DeserializeServiceAddressProcessReference(restServiceProcessDefinition, webServiceElement);

				// The container and item names here must match the ones Serialize uses. Both lists
				// live under the method element, not under the service element.
				DeserializeInputOutputParameters(restServiceProcessDefinition.InputParameters, "Inputs", "Input", methodElement);
				DeserializeInputOutputParameters(restServiceProcessDefinition.OutputParameters, "Outputs", "Output", methodElement);
				DeserializeTags(serviceProcessDefinitionElement, restServiceProcessDefinition);

				return restServiceProcessDefinition;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "deserializing a service process");
				throw;
			}
		}

		public XDocument Serialize(IGrpcServiceProcessDefinition serviceProcessDefinition)
		{
			try
			{
				var element = new XElement(XmlConstants.ElementName_ServiceProcessDefinition,
										   new XAttribute(XmlConstants.AttributeName_ServiceProcessId, serviceProcessDefinition.Id),
										   new XAttribute(XmlConstants.AttributeName_Name, serviceProcessDefinition.Name));

				// The extension is written only when non-empty, which matches the optional read on
				// load.
				if (serviceProcessDefinition.Namespace != null && serviceProcessDefinition.Namespace.NamespaceExtensionRoot.IsNotEmpty())
				{
					element.Add(new XAttribute(XmlConstants.AttributeName_NamespaceExtension, serviceProcessDefinition.Namespace.NamespaceExtensionRoot));
				}

				if (serviceProcessDefinition.ServiceReference != null)
				{
					element.Add(new XAttribute(XmlConstants.AttributeName_ServiceReferenceId, serviceProcessDefinition.ServiceReference.Id));
				}

				if (serviceProcessDefinition.Description.IsNotEmpty())
				{
					element.Add(new XAttribute(XmlConstants.AttributeName_Description, serviceProcessDefinition.Description));
				}

				// Writing this as an element keeps it symmetrical with the OptionalElement read on
				// load.
				if (serviceProcessDefinition.IsRenravelWebService)
				{
					element.Add(new XElement(XmlConstants.AttributeName_IsRenravelWebService, serviceProcessDefinition.IsRenravelWebService));
				}

				var methodElement = new XElement(XmlConstants.ElementName_Method, new XAttribute(XmlConstants.AttributeName_MethodName, serviceProcessDefinition.Method));
				var serviceElement = new XElement(XmlConstants.ElementName_Service,
												  new XAttribute(XmlConstants.AttributeName_ServiceName, serviceProcessDefinition.ServiceName),
												  new XAttribute(XmlConstants.AttributeName_GrpcServiceName, serviceProcessDefinition.GrpcServiceName),
												  new XAttribute(XmlConstants.AttributeName_ServiceNamespace, serviceProcessDefinition.ServiceNamespace),
												  new XAttribute(XmlConstants.AttributeName_DefaultAddress, serviceProcessDefinition.DefaultAddress),
												  methodElement);

				var webServiceElement = new XElement(XmlConstants.ElementName_WebService, serviceElement);
				// The address id attribute goes on the web-service element. On load it is honoured
				// only if a service reference was also resolved.
				if (serviceProcessDefinition.ServiceAddressProcessReference != null)
				{
					webServiceElement.Add(new XAttribute(XmlConstants.AttributeName_ServiceAddressId, serviceProcessDefinition.ServiceAddressProcessReference.ServiceAddressId));
				}

				element.Add(webServiceElement);

				// The method element was passed to the service element's constructor while it had
				// no parent, so it was attached rather than cloned. Parameters added to it now
				// therefore appear in the returned document.
				SerializeInputOutputParameters(serviceProcessDefinition.InputParameters, "Inputs", "Input", methodElement);
				SerializeInputOutputParameters(serviceProcessDefinition.OutputParameters, "Outputs", "Output", methodElement);
				SerializeTags(serviceProcessDefinition, element);

				return new XDocument(element);
			}
			catch (Exception exception)
			{
				// The definition's qualified name and id go into the log message so the failing
				// definition can be identified.
				ExceptionLogger.LogException(exception, "serializing service process [Name: [{0}], ID: [{1}]]", serviceProcessDefinition.QualifiedName, serviceProcessDefinition.Id);
				throw;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Creates the address reference only when the definition already has a service reference
		/// and the attribute is present and non-empty. Otherwise ServiceAddressProcessReference
		/// keeps whatever the constructor gave it.
		/// </summary>
		private void DeserializeServiceAddressProcessReference(GrpcServiceProcessDefinition restServiceProcessDefinition, XElement serviceElement)
		{
			if (restServiceProcessDefinition.ServiceReference != null)
			{
				string serviceAddressIdString = serviceElement.OptionalAttribute<string>(XmlConstants.AttributeName_ServiceAddressId);
				if (!string.IsNullOrEmpty(serviceAddressIdString))
				{
					var serviceAddressId = Identifier.Parse(serviceAddressIdString);
					restServiceProcessDefinition.ServiceAddressProcessReference = new ServiceAddressProcessReference(serviceAddressId, restServiceProcessDefinition);
				}
			}
		}

		private void DeserializeInputOutputParameters(GrpcServiceProcessParameterCollection parametersCollection,
													  string parametersElementName,
													  string parameterElementName,
													  XElement methodElement)
		{
			// A missing container element leaves the collection as constructed. This is the normal
			// case, because Serialize omits the container for an empty collection.
			var parametersElement = methodElement.Element(parametersElementName);
			if (parametersElement != null)
			{
				foreach (var parameterElement in parametersElement.Elements(parameterElementName))
				{
					string name = parameterElement.RequiredAttribute(XmlConstants.AttributeName_Name);
					string contractName = parameterElement.OptionalAttribute(XmlConstants.AttributeName_ContractName);
					string contractType = parameterElement.OptionalAttribute(XmlConstants.AttributeName_ContractType);

					var dataTypeId = Identifier.Parse(parameterElement.RequiredAttribute(XmlConstants.AttributeName_DataType));
					var dataType = FindDataTypeDefinition(dataTypeId);

					// An absent or empty classification means None. Otherwise the stored enum name
					// is converted back with ToEnum, the inverse of the SetAttributeValue call in
					// serialization.
					string classificationAttributeValue = parameterElement.OptionalAttribute(XmlConstants.AttributeName_Classification, string.Empty);
					var classification = VariableClassificationType.None;
					if (!string.IsNullOrEmpty(classificationAttributeValue))
					{
						classification = classificationAttributeValue.ToEnum<VariableClassificationType>();
					}

					string parameterIdString = parameterElement.OptionalAttribute(XmlConstants.AttributeName_ParameterId);
					// A parameter without a stored id gets a new GUID identifier, so loading the
					// same XML twice gives such parameters different ids.
					var parameterId = parameterIdString.IsNotEmpty() ? Identifier.Parse(parameterIdString) : GuidIdentifier.NewGuid;
					parametersCollection.Add(name, contractName, contractType, dataType, parameterId, classification);
				}
			}
		}

		/// <summary>
		/// Looks the id up in the current type service and, when nothing is found, falls back to
		/// CreateMissingType for the same id. A parameter with an unknown type is still added
		/// rather than failing the whole load.
		/// </summary>
		private ITypeDefinition FindDataTypeDefinition(Identifier dataTypeId)
		{
			var dataType = TypeDefinitionService.Current.FindById(dataTypeId);
			if (dataType == null)
			{
				dataType = TypeDefinitionService.Current.CreateMissingType(dataTypeId);
			}

			return dataType;
		}

		private void SerializeInputOutputParameters(GrpcServiceProcessParameterCollection parametersCollection,
													string parametersElementName,
													string parameterElementName,
													XElement methodElement)
		{
			// An empty collection produces no container element at all.
			if (parametersCollection.Any())
			{
				var parametersElement = new XElement(parametersElementName);
				methodElement.Add(parametersElement);

				// Parameters without a data type are skipped and lost on the next load. If every
				// parameter lacks a type, an empty container element is still written.
				foreach(var currentParameter in parametersCollection.Where(currentParameter => currentParameter.DataType != null))
				{
					// Null contract names and types are written as empty attributes, so the
					// attribute is always present.
					var parameterElement = new XElement(parameterElementName,
														new XAttribute(XmlConstants.AttributeName_Name, currentParameter.Name),
														new XAttribute(XmlConstants.AttributeName_ContractName, currentParameter.ContractName ?? string.Empty),
														new XAttribute(XmlConstants.AttributeName_ContractType, currentParameter.ContractType ?? string.Empty),
														new XAttribute(XmlConstants.AttributeName_DataType, currentParameter.DataType.Id));

					// The id attribute is optional here, matching the fallback to a new GUID on
					// load.
					if (currentParameter.Id != null)
					{
						parameterElement.SetAttributeValue(XmlConstants.AttributeName_ParameterId, currentParameter.Id);
					}

					// None is omitted, because on load an absent classification already defaults
					// to None.
					if (currentParameter.Classification != VariableClassificationType.None)
					{
						parameterElement.SetAttributeValue(XmlConstants.AttributeName_Classification, currentParameter.Classification);
					}

					parametersElement.Add(parameterElement);
				}
			}
		}

		/// <summary>
		/// Returns null when the definition has no service reference id. For an id that cannot be
		/// found, a missing reference is created only when a load context is supplied. Otherwise
		/// null is returned, and the address reference is skipped later.
		/// </summary>
		private IServiceReferenceDefinition DeserializeServiceReference(XElement serviceProcessDefinitionElement, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
		{
			IServiceReferenceDefinition serviceReferenceDefinition = null;
			string serviceReferenceIdString = serviceProcessDefinitionElement.OptionalAttribute(XmlConstants.AttributeName_ServiceReferenceId);
			if (serviceReferenceIdString.IsNotEmpty())
			{
				var serviceReferenceId = Identifier.Parse(serviceReferenceIdString);
				serviceReferenceDefinition = GrpcServiceReferenceDefinitionService.Current.FindById(serviceReferenceId);
				if (serviceReferenceDefinition == null && modelLoadContext != null)
				{
					serviceReferenceDefinition = GrpcServiceReferenceDefinitionService.Current.CreateMissingGrpcServiceReference(serviceReferenceId, libraryDco);
				}
			}

			return serviceReferenceDefinition;
		}

		#endregion
	}
}
