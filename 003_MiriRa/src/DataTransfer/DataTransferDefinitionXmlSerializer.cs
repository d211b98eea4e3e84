/*
 * Converts data transfer definitions to and from an XML document whose root is
 * "DataTransferDefinition". Deserialize resolves the originator first and then builds the inner
 * entity definition and the definition. It then links the BasedOn definition, refreshes, and reads
 * the properties, contract name, target namespace and tags. The context field is set on each
 * Deserialize call and read by the IsMissingModel and CreateMissingModel overrides. When there is
 * no context, no placeholders are created. An unresolved BasedOn raises UnprocessedDependency and
 * makes Deserialize return null. Serialize writes the same attributes and elements that
 * Deserialize reads.
 */
using System;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.WebService;

namespace MiriRa.DataTransfer
{
	public class DataTransferDefinitionXmlSerializer : EntityPropertyContainerXmlSerializer, IDataTransferDefinitionXmlSerializer
	{
		/// <summary>
		/// Overwritten on every three-argument Deserialize call and kept afterwards, so later
		/// overridden callbacks see the last call's context; null when entered through the
		/// two-argument overload.
		/// </summary>
		private ModelLoadContext context;

		/// <inheritdoc />
		public event EventHandler<UnprocessedDependencyEventArgs> UnprocessedDependency;

		/// <inheritdoc />
		public IDataTransferDefinition Deserialize(XDocument serializedDataTransferDefinition, LibraryDco libraryDco)
		{
			try
			{
				// With a null context, an unknown BasedOn is never treated as a missing model, so
				// it always raises UnprocessedDependency and yields null.
				return Deserialize(serializedDataTransferDefinition, libraryDco, null);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "deserializing data transfer definition");
				// Failures inside the inner overload's try block are logged there and again here
				// before being rethrown.
				throw;
			}
		}

		/// <inheritdoc />
		public IDataTransferDefinition Deserialize(XDocument serializedDataTransferDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
		{
			var element = serializedDataTransferDefinition.RequiredElement("DataTransferDefinition");

			// Assigned before any lookup, because SetBasedOnProperty and the base-class property
			// loading call the overrides that read this field.
			context = modelLoadContext;

			// Id and name are parsed outside the try block so the catch below can include them in
			// its log message.
			var id = Identifier.Parse(element.RequiredAttribute("DataTransferId"));
			var name = element.RequiredAttribute("Name");

			try
			{
				// The originator is resolved first because its PropertyNamespace feeds the inner
				// entity definition; with no originator the namespace passed is null.
				var originatorDefinition = GetOriginatorDefinition(element, libraryDco, modelLoadContext);
				var innerEntityDefinition = new DataTransferEntityDefinition(name, id, libraryDco, originatorDefinition?.PropertyNamespace);

				var definition = new DataTransferDefinition(name, id, originatorDefinition, innerEntityDefinition, libraryDco)
				{
					// DataTransferEntityDefinition is considered the model of the data transfer, as actual model dependencies (properties & base data) are stored there
					// DataTransferDefinition however is considered the design view of the data transfer.
					Description = element.OptionalAttribute("Description"),
					ContractType = element.OptionalAttribute("ContractType"),
				};

				// A missing or empty BasedOn attribute becomes null and is not parsed, so
				// SetBasedOnProperty leaves BasedOn unset.
				var basedOnIdString = element.OptionalAttribute("BasedOn").CoerceEmptyStringToNull().IfNotNull(Identifier.Parse);
				if (!SetBasedOnProperty(basedOnIdString, libraryDco, definition.InnerEntityDefinition, definition))
				{
					// The UnprocessedDependency event has already been raised for the unresolved
					// BasedOn id at this point.
					return null;
				}

				definition.Refresh();

				var propertielsElement = element.Element("Properties");
				if (propertielsElement != null)
				{
					// When there is no Properties element this is skipped and the definition is
					// still returned without its own properties.
					DeserializeEntityProperties(propertielsElement, definition, out var loadProperties);
					if (!loadProperties)
					{
						return null;
					}
				}

				definition.ContractName = element.OptionalElement<string>("ContractName");
				definition.ServiceTargetNamespace = element.OptionalElement<string>("TargetNamespace");

				DeserializeTags(element, definition);

				return definition;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "deserializing data transfer definition [Name: [{0}], ID: [{1}]]", name, id);
				throw;
			}
		}

		/// <inheritdoc />
		public XDocument Serialize(IDataTransferDefinition dataTransferDefinition)
		{
			try
			{
				var element = new XElement("DataTransferDefinition");

				// A null Name is written as an empty attribute, so the attribute is always present
				// for the RequiredAttribute read.
				element.Add(new XAttribute("Name", dataTransferDefinition.Name ?? string.Empty));

				if (dataTransferDefinition.BasedOn != null)
				{
					element.Add(new XAttribute("BasedOn", Convert.ToString(dataTransferDefinition.BasedOn.Id)));
				}

				// Always written, because Deserialize requires DataTransferId.
				element.Add(new XAttribute("DataTransferId", dataTransferDefinition.Id));
				if (dataTransferDefinition.Originator != null)
				{
					element.Add(new XAttribute("OriginatorId", dataTransferDefinition.Originator.Id));
					// The model type is stored next to the originator id so a reader can create a
					// placeholder of the right kind when the originator cannot be found.
					element.Add(new XAttribute("OriginatorModelType", dataTransferDefinition.OriginatorModelType));
				}

				if (!dataTransferDefinition.ContractType.IsNullOrEmpty())
				{
					element.Add(new XAttribute("ContractType", dataTransferDefinition.ContractType));
				}

				if (!dataTransferDefinition.Description.IsEmpty())
				{
					element.Add(new XAttribute("Description", dataTransferDefinition.Description));
				}

				// Always added, even with no properties, so output from here always takes the
				// property-loading branch on read.
				var properties = new XElement("Properties");
				SerializeEntityProperties(dataTransferDefinition, properties);
				element.Add(properties);

				if (dataTransferDefinition.ContractName.IsNotEmpty())
				{
					var contractNameElement = new XElement("ContractName");
					contractNameElement.Value = dataTransferDefinition.ContractName;
					element.Add(contractNameElement);
				}

				if (dataTransferDefinition.ServiceTargetNamespace.IsNotEmpty())
				{
					var serviceTargetNamespaceElement = new XElement("TargetNamespace")
						{
							Value = dataTransferDefinition.ServiceTargetNamespace,
						};
					element.Add(serviceTargetNamespaceElement);
				}

				SerializeTags(dataTransferDefinition, element);

				return new XDocument(element);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "serializing data transfer [{0}]", dataTransferDefinition);
				throw;
			}
		}

		/// <inheritdoc />
		public IDataTransferOriginatorDefinition RetrieveOriginatorModel(XDocument serializedModelDefinition, out Identifier originatorId)
		{
			try
			{
				var element = serializedModelDefinition.RequiredElement("DataTransferDefinition");

				IDataTransferOriginatorDefinition definition = null;
				originatorId = null;

				// Unlike GetOriginatorDefinition this only looks the model up and never creates a
				// placeholder. originatorId is still returned when the lookup fails, and stays
				// null when the attribute is absent or empty.
				string originatorIdString = element.OptionalAttribute("OriginatorId");
				if (originatorIdString.IsNotEmpty())
				{
					originatorId = Identifier.Parse(originatorIdString);
					definition = ModelDefinitionServicesUtil.FindModelById(originatorId) as IDataTransferOriginatorDefinition;
				}

				return definition;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining originator model");
				throw;
			}
		}

		/// <inheritdoc />
		protected override void OnUnprocessedDependency(UnprocessedDependencyEventArgs eventArgs)
		{
			UnprocessedDependency?.Invoke(this, eventArgs);
		}
		/// <inheritdoc />
		protected override void VerifyModelIsKnown(Identifier modelId, string context, string processingModel)
		{
			// Never throws without a load context, because IsMissingModel is then false.
			if (IsMissingModel(modelId))
			{
				throw new Renravel.Common.Exception.MissingDependencyException(modelId, $"Cannot find an model with the ID {modelId} ({context}) while processing {processingModel}");
			}
		}

		/// <inheritdoc />
		protected override bool IsMissingModel(Identifier modelId)
		{
			var isModelMissing = false;
			// A model counts as missing only when a load context exists and does not know the id.
			if (context != null && !context.IsKnownModel(modelId))
			{
				isModelMissing = true;
			}

			return isModelMissing;
		}

		/// <inheritdoc />
		protected override IModelDefinition CreateMissingModel(Identifier modelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition)
		{
			IDataTransferDefinition missingModel = null;
			if (context != null)
			{
				// SetBasedOnProperty passes null as the base model here.
				missingModel = DataTransferDefinitionService.Current.CreateMissingDataTransfer(modelId, libraryDco, baseModelDefinition);
			}

			return missingModel;
		}

		/// <inheritdoc />
		protected override bool AddChildEntityProperty(IPropertiesProviderModelDefinition currentModelDefinition, string propertyName, Identifier propertyId, Identifier childEntityId, bool isList, bool isOverride, OverrideMapping overrideMapping)
		{
			// A child entity property in the XML therefore makes deserialization fail; the
			// exception is logged and rethrown by Deserialize.
			throw new NotSupportedException("Child entity properties are not supported on data transfer.");
		}

		/// <summary>
		/// Returns true when there is no BasedOn id or when it resolves to an existing or
		/// placeholder definition. Example: FindById returns null and the context is null;
		/// IsMissingModel is then false, so the event is raised and false is returned.
		/// </summary>
		private bool SetBasedOnProperty(Identifier basedOnId, LibraryDco libraryDco, IEntityDefinition innerEntityDefinition, IDataTransferDefinition dataTransferDefinition)
		{
			if (basedOnId != null)
			{
				var basedOnDefinition = DataTransferDefinitionService.Current.FindById(basedOnId);
				if (basedOnDefinition == null)
				{
					if (IsMissingModel(basedOnId))
					{
						basedOnDefinition = CreateMissingModel(basedOnId, libraryDco, null) as IDataTransferDefinition;
					}
					else
					{
						OnUnprocessedDependency(new UnprocessedDependencyEventArgs(innerEntityDefinition.QualifiedName, Convert.ToString(basedOnId)));
						return false;
					}
				}

				dataTransferDefinition.BasedOn = basedOnDefinition;
			}

			return true;
		}

		/// <summary>
		/// Returns null when the attribute is empty, or when the lookup fails and there is no load
		/// context.
		/// </summary>
		private IDataTransferOriginatorDefinition GetOriginatorDefinition(XElement element, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
		{
			IDataTransferOriginatorDefinition definition = null;
			string originatorIdString = element.OptionalAttribute("OriginatorId");
			if (originatorIdString.IsNotEmpty())
			{
				var originatorId = Identifier.Parse(originatorIdString);
				definition = ModelDefinitionServicesUtil.FindModelById(originatorId) as IDataTransferOriginatorDefinition;
				if (definition == null && modelLoadContext != null)
				{
					definition = CreateMissingOriginatorDefinition(element, libraryDco, originatorId);
				}
			}

			return definition;
		}

		private IDataTransferOriginatorDefinition CreateMissingOriginatorDefinition(XElement element, LibraryDco libraryDco, Identifier originatorId)
		{
			IDataTransferOriginatorDefinition definition = null;

			var modelType = GetModelType(element);
			// Any other value, including the default used when OriginatorModelType is absent,
			// leaves the result null.
			switch (modelType)
			{
				case ModelType.ExternalReference:
					definition = ExternalReferenceDefinitionService.Current.CreateMissingExternalReference(originatorId, libraryDco);
					break;
				case ModelType.RestServiceReference:
					definition = RestServiceReferenceDefinitionService.Current.CreateMissingRestServiceReference(originatorId, libraryDco);
					break;
				case ModelType.SoapServiceReference:
					definition = SoapServiceReferenceDefinitionService.Current.CreateMissingSoapServiceReference(originatorId, libraryDco);
					break;
				case ModelType.GrpcServiceReference:
					definition = GrpcServiceReferenceDefinitionService.Current.CreateMissingGrpcServiceReference(originatorId, libraryDco);
					break;
			}

			return definition;
		}

		private ModelType GetModelType(XElement element)
		{
			string modelTypeString = element.OptionalAttribute("OriginatorModelType");
			// Falls back to the enum's default value when the attribute is missing or empty.
			var modelType = default(ModelType);
			if (modelTypeString.IsNotEmpty())
			{
				modelType = modelTypeString.ToEnum<ModelType>();
			}

			return modelType;
		}
	}
}
