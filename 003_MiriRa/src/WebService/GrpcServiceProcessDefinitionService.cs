/*
 * Keeps gRPC service process definitions in the shared model registry: it loads them from XML,
 * saves them back, raises added, updated and deleted events, and hands out cached placeholders for
 * processes that cannot be found. It also turns a gRPC method's request and response messages into
 * data transfer definitions. GenerateDataTransferDefinitions builds a dependency map of message
 * entities and closes it transitively, then creates a definition shell for each new entity and
 * fills in its base and properties. ExtractGeneratedDataTransferDefinitionsInDependencyOrder then
 * returns those definitions so that each comes after the ones it depends on. The placeholder cache
 * and its counter are wiped whenever a project load begins.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Events;
using Renravel.Common.Extension;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Common.Utility.ExternalBehavior;
using Renravel.Common.Utility.ExternalBehavior.GrpcService;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;

namespace MiriRa.WebService
{
	/// <summary>
	/// Registered as a singleton, so the placeholder cache, its counter and the project-load
	/// subscription are shared by every caller that resolves the service through Current.
	/// </summary>
	[Singleton]
	public class GrpcServiceProcessDefinitionService : ModelDefinitionServiceBase<IGrpcServiceProcessDefinition>,
		IGrpcServiceProcessDefinitionService
	{
		/// <summary>
		/// Maps lower-cased gRPC scalar type names to platform type definition names. Every key
		/// must stay lower case, because lookups lower the incoming name first. For example,
		/// "DateTime" becomes "datetime", which gives "Date", and "Int64" has no entry, so it is
		/// not treated as a primitive.
		/// </summary>
		private readonly Dictionary<string, string> _xsdPrimitiveTypeConversions =
			new Dictionary<string, string>
			{
				{"int", "Integer"},
				{"integer", "Integer"},
				{"long", "Integer"},
				{"ulong", "Integer"},
				{"uint", "Integer"},
				{"short", "Integer"},
				{"string", "Text"},
				{"decimal", "Decimal"},
				{"double", "Decimal"},
				{"float", "Decimal"},
				{"date", "Date"},
				{"datetime", "Date"},
				{"bool", "YesNoQuestion"},
				{"boolean", "YesNoQuestion"}
			};

		/// <summary>
		/// Consulted only when the generation context counts as a Renravel web service; otherwise
		/// these names are treated as message entities. For example, "NullableCurrency" is lowered
		/// to "nullablecurrency" and gives "Currency".
		/// </summary>
		private readonly Dictionary<string, string> _xsdSpecificTypeConversions =
			new Dictionary<string, string>
			{
				{"currency", "Currency"},
				{"nullablecurrency", "Currency"},
				{"gtcfile", "ALDENORFile"}
			};

		/// <summary>
		/// Guards _missingIdentifierChange so that NextMissingIdentifier and ResetMissingIdentifier
		/// do not interleave.
		/// </summary>
		private readonly object _idLock = new object();
		/// <summary>
		/// Placeholders for missing processes, keyed by the missing model Id. A second request for
		/// the same Id gets the cached object. The cache is emptied only by
		/// RemoveMissingProcessModelDefinitions.
		/// </summary>
		private readonly ConcurrentDictionary<Identifier, IGrpcServiceProcessDefinition> _missingModels;
		private readonly IGrpcServiceProcessDefinitionXmlSerializer _xmlSerializer;
		/// <summary>
		/// Sequence number given to each new placeholder. It starts at 0 and goes back to 0 when
		/// the placeholders are wiped on project load.
		/// </summary>
		private int _missingIdentifierChange;

		#region Constructors

		// ReSharper disable once MemberCanBePrivate.Global
		public GrpcServiceProcessDefinitionService(
			IGrpcServiceProcessDefinitionXmlSerializer serviceProcessDefinitionXmlSerializer)
		{
			// The serializer is used both when loading definitions from XML and in Persist.
			_xmlSerializer = serviceProcessDefinitionXmlSerializer;
			_missingModels = new ConcurrentDictionary<Identifier, IGrpcServiceProcessDefinition>();

			// Normally a missing service processes indefinitely stays missing until reload
			// However we handle the ProjectLoadBeginEvent below to wipe them out on reload
			ProjectLoadBeginEvent.SubscribeUsing(OnProjectLoadBeginEventData);
		}

		#endregion

		/// <summary>
		/// Resolves the registered singleton through ServiceFactory on every access rather than
		/// caching it here.
		/// </summary>
		public static IGrpcServiceProcessDefinitionService Current =>
			ServiceFactory.Current.GetSingleton<IGrpcServiceProcessDefinitionService>();

		public override ModelType ModelType => ModelType.ServiceProcess;

		#region Public Methods

		/// <summary>
		/// If a definition with the same Id is already registered, that object is updated in place
		/// from the argument and re-registered, and an updated event is raised. Otherwise the
		/// argument itself is registered and an added event is raised. Persist runs before the
		/// registry changes, but on the update path UpdateFrom has already changed the cached
		/// object by then.
		/// </summary>
		public override void Save(IGrpcServiceProcessDefinition modelDefinition,
			IOperatingContext operatingContext)
		{
			// Every public entry point logs the failure with a short description and rethrows the
			// original exception, so callers still see it.
			try
			{
				Guard.NullArgument(modelDefinition, nameof(modelDefinition));
				Guard.State(modelDefinition.IsImmutable,
					"service process definition is immutable.");

				var modelDefinitionToSave = FindById(modelDefinition.Id);
				var isUpdate = false;

				if (modelDefinitionToSave == null)
				{
					modelDefinitionToSave = modelDefinition;
				}
				else
				{
					isUpdate = true;
					modelDefinitionToSave.UpdateFrom(modelDefinition, operatingContext);
				}

				Persist(modelDefinitionToSave);

				if (isUpdate)
				{
					// Removing before adding re-registers the updated object under the same Id
					// with the caller's operating context.
					ModelDefinitions.Remove(modelDefinitionToSave.Id);
					ModelDefinitions.Add(modelDefinitionToSave.Id, modelDefinitionToSave, operatingContext);

					GrpcServiceProcessUpdatedEvent.PublishEvent(
						new GrpcServiceProcessUpdatedEventData(modelDefinitionToSave));
				}
				else
				{
					ModelDefinitions.Add(modelDefinitionToSave.Id, modelDefinitionToSave, operatingContext);

					// A newly added definition is left immutable once it is registered.
					if (!modelDefinitionToSave.IsImmutable)
						modelDefinitionToSave.IsImmutable = true;

					GrpcServiceProcessAddedEvent.PublishEvent(
						new GrpcServiceProcessAddedEventData(modelDefinitionToSave));
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "saving service process [{0}]", modelDefinition);
				throw;
			}
		}

		/// <summary>
		/// The deleted event carries the argument cast with as, so its payload is null when the
		/// argument is not a gRPC service process definition.
		/// </summary>
		public override void Delete(IModelDefinition modelDefinition, IOperatingContext operatingContext)
		{
			try
			{
				base.Delete(modelDefinition, operatingContext);

				GrpcServiceProcessDeletedEvent.PublishEvent(
					new GrpcServiceProcessDeletedEventData(modelDefinition as IGrpcServiceProcessDefinition));
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "deleting process [{0}]", modelDefinition);
				throw;
			}
		}

		/// <summary>
		/// Deserialises each carrier's XML in the context of that carrier's library and registers
		/// the result, without persisting it and without raising events. If one carrier fails, the
		/// loop stops, and definitions added before the failure stay registered.
		/// </summary>
		public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos,
			IOperatingContext operatingContext)
		{
			try
			{
				foreach (var modelDefinitionDco in modelDefinitionDcos)
				{
					var modelDefinition =
						_xmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml,
							modelDefinitionDco.Library);

					ModelDefinitions.Add(modelDefinition.Id, modelDefinition, operatingContext);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "loading service process definitions");
				throw;
			}
		}

		/// <summary>
		/// Returns the cached placeholder for the Id, or creates a
		/// MissingGrpcServiceProcessDefinition numbered by NextMissingIdentifier. The placeholder
		/// is registered under the current project's context, not a caller's context. For example,
		/// the first two distinct missing Ids after a load get the numbers 0 and 1.
		/// </summary>
		public IGrpcServiceProcessDefinition CreateMissingGrpcServiceProcess(Identifier missingModelId,
			LibraryDco libraryDco)
		{
			try
			{
				return _missingModels.GetOrAdd(missingModelId, currentModelId =>
				{
					// Analysis disable once ConvertToLocalFunction
					var missingServiceProcess = new MissingGrpcServiceProcessDefinition(currentModelId, libraryDco,
						NextMissingIdentifier()
					);

					ModelDefinitions.Add(currentModelId, missingServiceProcess,
						ProjectDefinition.Current.Context);

					return missingServiceProcess;
				});
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating missing gRPC service process for ID [{0}]",
					missingModelId);
				throw;
			}
		}

		/// <summary>
		/// Gathers the entity definitions used as the inner type of any input or output parameter,
		/// across all definitions retrieved for the context. The HashSet keeps each entity once,
		/// even when many processes share it.
		/// </summary>
		public IEnumerable<IEntityDefinition> FindParameterEntities(IOperatingContext operatingContext)
		{
			try
			{
				var parameterEntityDefinitions = new HashSet<IEntityDefinition>();

				var serviceDefinitions = RetrieveDefinitions(operatingContext).ToList();

				if (serviceDefinitions.IsNotEmpty())
				{
					foreach (var serviceDefinition in serviceDefinitions)
					{
						if (serviceDefinition.InputParameterTypes.IsNotEmpty())
						{
							parameterEntityDefinitions.AddRange(
								serviceDefinition.InputParameterTypes.Values
									.Where(typeDefinition => typeDefinition.InnerTypeDefinition.IsEntity())
									.Select(typeDefinition =>
										typeDefinition.InnerTypeDefinition.ModelDefinition as IEntityDefinition));
						}

						if (serviceDefinition.OutputParameterTypes.IsNotEmpty())
						{
							parameterEntityDefinitions.AddRange(
								serviceDefinition.OutputParameterTypes.Values
									.Where(typeDefinition => typeDefinition.InnerTypeDefinition.IsEntity())
									.Select(typeDefinition =>
										typeDefinition.InnerTypeDefinition.ModelDefinition as IEntityDefinition));
						}
					}
				}

				return parameterEntityDefinitions;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "removing all model definitions");
				throw;
			}
		}

		/// <summary>
		/// Returns null when either argument is null, when the input message entity is not found,
		/// or when a non-Renravel method takes "Empty". For a Renravel service, the message's own
		/// fields become the inputs. Otherwise the message itself is the single input.
		/// </summary>
		public IList<GrpcProperty> DetermineInputs(GrpcMethod grpcMethod,
			GrpcServiceInformation serviceInformation)
		{
			try
			{
				IList<GrpcProperty> inputProperties = null;

				if (grpcMethod != null && serviceInformation != null)
				{
					// For a Renravel web service the request message is unpacked into its fields.
					// For any other service, the message stays a single opaque input.
					if (IsRenravelWebService(serviceInformation, grpcMethod))
					{
						if (grpcMethod.Input != null)
						{
							// The message is matched to an entity by exact, case-sensitive name. A
							// missing entity leaves the result null rather than empty.
							var inputEntity = serviceInformation.Entities.FirstOrDefault(entity =>
								entity.Name == grpcMethod.Input.Type);

							if (inputEntity != null)
							{
								// Skip some bogus properties
								inputProperties = inputEntity.Properties
									.Where(grpcProperty => !WebServiceInputOutputPropertyIsBogus(grpcProperty))
									.ToList();
							}
						}
					}
					else if (!grpcMethod.Input.Type.Equals("Empty", StringComparison.OrdinalIgnoreCase))
					{
						// For example, a method taking "GetOrderRequest" gets that one property as
						// its only input, while "empty" in any letter case gives null.
						inputProperties = new List<GrpcProperty> {grpcMethod.Input};
					}
				}

				return inputProperties;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining inputs for Renravel Web Service [{0}]",
					grpcMethod?.Name ?? string.Empty);
				throw;
			}
		}

		/// <summary>
		/// Works the same way as DetermineInputs, but on the method's Output. It returns null when
		/// either argument is null, when the response entity is missing, or when a non-Renravel
		/// method returns "Empty".
		/// </summary>
		public IList<GrpcProperty> DetermineOutputs(GrpcMethod grpcMethod,
			GrpcServiceInformation serviceInformation)
		{
			try
			{
				IList<GrpcProperty> outputProperties = null;

				if (grpcMethod != null && serviceInformation != null)
				{
					if (IsRenravelWebService(serviceInformation, grpcMethod))
					{
						if (grpcMethod.Output != null)
						{
							var outputEntity = serviceInformation.Entities.FirstOrDefault(entity =>
								entity.Name == grpcMethod.Output.Type);

							if (outputEntity != null)
							{
								// Skip some bogus properties
								outputProperties = outputEntity.Properties
									.Where(grpcProperty =>
										!WebServiceInputOutputPropertyIsBogus(grpcProperty))
									.ToList();
							}
						}
					}
					else if (!grpcMethod.Output.Type.Equals("Empty", StringComparison.OrdinalIgnoreCase))
					{
						outputProperties = new List<GrpcProperty> {grpcMethod.Output};
					}
				}

				return outputProperties;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining inputs for Renravel Web Service [{0}]",
					grpcMethod?.Name ?? string.Empty);
				throw;
			}
		}

		/// <summary>
		/// The service-kind decision is made once and stored on the context, so every later step in
		/// this generation uses the same primitive-mapping rules.
		/// </summary>
		public GrpcServiceDataTransferGenerationResult GenerateDataTransferDefinitions(
			GrpcMethod grpcMethod,
			IServiceReferenceDefinition serviceReference,
			GrpcServiceInformation serviceInformation,
			IOperatingContext operatingContext)
		{
			try
			{
				var context = new GrpcDataTransferGenerationContext
				{
					Method = grpcMethod,
					ServiceInformation = serviceInformation,
					ServiceReference = serviceReference,
					OperatingContext = operatingContext,
					IsRenravelWebService = IsRenravelWebService(serviceInformation, grpcMethod)
				};

				// The dependency map has to be on the context before GenerateDataTransfers runs,
				// because that method creates one definition for each key of the map.
				GenerateDependencyMap(context);

				return GenerateDataTransfers(context);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "generating data transfers");
				throw;
			}
		}

		public bool IsNullableProperty(GrpcProperty grpcProperty)
		{
			try
			{
				return grpcProperty.IsNullable;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining if property is nullable [{0}]", grpcProperty.Name);
				throw;
			}
		}

		/// <summary>
		/// A property counts as a list when it is flagged as repeated itself, or when its type
		/// names a wrapper entity (matched case-insensitively) holding a single repeated property.
		/// For example, a property of type "OrderList", whose entity has only a repeated "Items",
		/// counts as a list.
		/// </summary>
		public bool IsListProperty(GrpcProperty grpcProperty, GrpcServiceInformation serviceInformation)
		{
			try
			{
				var isList = grpcProperty.IsList;

				if (!grpcProperty.IsList)
				{
					var currentGrpcEntity = serviceInformation.Entities.FirstOrDefault(currentGrpcEntity =>
						currentGrpcEntity.Name.Equals(grpcProperty.Type, StringComparison.OrdinalIgnoreCase));

					if (currentGrpcEntity != null) isList = IsListGrpcType(currentGrpcEntity);
				}

				return isList;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining if property is a List property [{0}]",
					grpcProperty.Name);
				throw;
			}
		}

		/// <summary>
		/// Unwraps a list wrapper to its element type name. It returns a base class name that maps
		/// to a primitive in place of the entity's own name. For example, "OrderList" wrapping
		/// "Order" gives "Order". An entity whose base is "int" gives "int". An unmatched name
		/// comes back unchanged.
		/// </summary>
		public string FindInnerPropertyTypeName(string grpcPropertyType,
			GrpcServiceInformation serviceInformation,
			bool generationContextIsRenravelWebService)
		{
			try
			{
				var grpcEntity = serviceInformation.Entities.FirstOrDefault(currentGrpcEntity =>
				{
					Guard.NullReference(currentGrpcEntity.Name, "grpcEntity.Name");
					Guard.NullReference(grpcPropertyType, "grpcPropertyType");

					return currentGrpcEntity.Name.Equals(grpcPropertyType, StringComparison.OrdinalIgnoreCase);
				});

				if (grpcEntity != null)
				{
					if (IsListGrpcType(grpcEntity))
					{
						return GetListType(grpcEntity);
					}

					if (grpcEntity.BaseClass.IsNotEmpty() && IsReferenceableType(grpcEntity.BaseClass,
						    generationContextIsRenravelWebService))
					{
						return grpcEntity.BaseClass;
					}
				}

				return grpcPropertyType;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding inner gRPC entity for [{0}]", grpcPropertyType);
				throw;
			}
		}

		/// <summary>
		/// Returns the entity that generation should work on: the element entity of a list wrapper,
		/// which is null if the element is not an entity, or the matched entity itself. It returns
		/// null when nothing matches by name, or when the entity's base class maps to a primitive,
		/// so that such a type is resolved as a primitive instead.
		/// </summary>
		public GrpcEntity FindInnerGrpcEntity(GrpcProperty grpcProperty,
			GrpcServiceInformation serviceInformation,
			bool generationContextIsRenravelWebService)
		{
			try
			{
				var grpcEntity = serviceInformation.Entities.FirstOrDefault(currentGrpcEntity =>
					currentGrpcEntity.Name.Equals(grpcProperty.Type, StringComparison.OrdinalIgnoreCase));


				if (grpcEntity != null)
				{
					if (IsListGrpcType(grpcEntity))
					{
						var innerType = GetListType(grpcEntity);

						return serviceInformation.Entities.FirstOrDefault(currentGrpcEntity =>
							currentGrpcEntity.Name.Equals(innerType, StringComparison.OrdinalIgnoreCase));
					}

					if (grpcEntity.BaseClass.IsNotEmpty() && IsReferenceableType(grpcEntity.BaseClass,
						    generationContextIsRenravelWebService))
					{
						return null;
					}

					return grpcEntity;
				}

				return null;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding inner gRPC entity for [{0}]", grpcProperty.Name);
				throw;
			}
		}

		/// <summary>
		/// Keeps only the generated definitions named in uniqueParameterTypes, orders their gRPC
		/// entities by dependency and maps them back to definitions. It returns null, not an empty
		/// list, when there is nothing to order.
		/// </summary>
		public IList<IDataTransferDefinition> ExtractGeneratedDataTransferDefinitionsInDependencyOrder(
			HashSet<IIdentifierProvider> uniqueParameterTypes,
			GrpcServiceDataTransferGenerationResult dataTransferGenerationResult)
		{
			try
			{
				IList<IDataTransferDefinition> outputDataTransferDefinitions = null;

				if (uniqueParameterTypes.IsNotEmpty() && dataTransferGenerationResult != null)
				{
					var generatedDtos =
						ExtractGeneratedGrpcEntities(uniqueParameterTypes, dataTransferGenerationResult);

					var topologicallyOrderedGrpcEntities =
						OrderByDependency(generatedDtos, dataTransferGenerationResult);

					outputDataTransferDefinitions =
						ExtractDataTransfersInOrder(topologicallyOrderedGrpcEntities,
							dataTransferGenerationResult);
				}

				return outputDataTransferDefinitions;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "extracting ordered data transfer definitions");
				throw;
			}
		}

		public override void Persist(IGrpcServiceProcessDefinition serviceProcessDefinition)
		{
			try
			{
				// Writes the serialised XML through the base Persist overload to the path given by
				// the definition's persistence details.
				Persist(_xmlSerializer.Serialize(serviceProcessDefinition),
					serviceProcessDefinition.PersistencePathDetails.GetPersistencePath());
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "persisting [{0}]", serviceProcessDefinition);
				throw;
			}
		}

		/// <summary>
		/// Decides which rules the rest of generation uses. The input check and the output check
		/// only refine each other when the matching entity is found. A method whose response entity
		/// is missing keeps the result of the input check alone.
		/// </summary>
		public bool IsRenravelWebService(GrpcServiceInformation serviceInformation, GrpcMethod grpcMethod)
		{
			var hasGrpcEntityParameterTypes = false;

			if (grpcMethod.Input != null)
			{
				var inputGrpcEntity = serviceInformation.Entities.FirstOrDefault(entity =>
					entity.Name == grpcMethod.Input.Type);

				if (inputGrpcEntity != null)
				{
					// True when the request entity has at least one property other than
					// Validations, DeletedEntities or IsEvent.
					hasGrpcEntityParameterTypes = inputGrpcEntity.Properties.Any(grpcProperty =>

						// Skip some bogus properties that are not real
						!WebServiceInputOutputPropertyIsBogus(grpcProperty));
				}
			}

			if (grpcMethod.Output != null)
			{
				var outputGrpcEntity = serviceInformation.Entities.FirstOrDefault(entity =>
					entity.Name == grpcMethod.Output.Type);

				if (outputGrpcEntity != null)
				{
					// An output entity that has only skipped properties makes the flag false, even
					// when the input entity qualified.
					hasGrpcEntityParameterTypes = hasGrpcEntityParameterTypes && outputGrpcEntity.Properties.Any(
						grpcProperty =>

							// Skip some bogus properties that are not real
							!WebServiceInputOutputPropertyIsBogus(grpcProperty));
				}
			}

			// && binds tighter than ||, so this is (namespace ends with "GrpcService" and both
			// messages have real fields) or (project does not support external services). For
			// example, "Sales.OrdersGrpcService" with real request and response fields gives true.
			// Any service gives true in a project that does not support external services.
			return (serviceInformation.ServiceNamespace.IsNotEmpty() &&
			        serviceInformation.ServiceNamespace.EndsWith("GrpcService"))
			       && hasGrpcEntityParameterTypes ||
			       !ProjectDefinition.Current.SupportsExternalServices;
		}

		#endregion

		#region Helper Methods,, etc.

		/// <summary>
		/// Post-increment hands out the current value, then advances it: 0, 1, 2 and so on.
		/// </summary>
		private int NextMissingIdentifier()
		{
			lock (_idLock)
			{
				return _missingIdentifierChange++;
			}
		}

		/// <summary>
		/// Unregisters each placeholder, restarts numbering from 0 and empties the cache. The next
		/// CreateMissingGrpcServiceProcess for any Id therefore builds a new placeholder.
		/// </summary>
		private void RemoveMissingProcessModelDefinitions()
		{
			foreach (var missingModel in _missingModels.Values) RemoveDefinition(missingModel);

			ResetMissingIdentifier();

			_missingModels.Clear();
		}

		private void ResetMissingIdentifier()
		{
			lock (_idLock)
			{
				_missingIdentifierChange = 0;
			}
		}

		/// <summary>
		/// Seeds the map from the properties DetermineInputs and DetermineOutputs return. Each
		/// non-primitive property pulls in its entity and everything that entity reaches, and the
		/// map is then closed transitively. A method whose parameters are all primitive ends with
		/// an empty map.
		/// </summary>
		private void GenerateDependencyMap(GrpcDataTransferGenerationContext context)
		{
			var allGrpcProperties =
				Get_GrpcPropertiesForContextMethodInputsAndOutputs(context.Method, context.ServiceInformation);

			var dependencyMap = new Dictionary<GrpcEntity, HashSet<GrpcEntity>>();

			if (allGrpcProperties.IsNotEmpty())
				foreach (var grpcProperty in allGrpcProperties)
					PopulateGrpcPropertyIntoEntityDependencyMap(grpcProperty, dependencyMap,
						context.ServiceInformation, context.IsRenravelWebService);

			PopulateDependencyMap(dependencyMap);

			context.DependencyMap = dependencyMap;
		}

		private void PopulateGrpcPropertyIntoEntityDependencyMap(GrpcProperty grpcProperty,
			IDictionary<GrpcEntity, HashSet<GrpcEntity>> dependencyMap,
			GrpcServiceInformation serviceInformation,
			bool generationContextIsRenravelWebService)
		{
			// Primitive-mapped types carry no entity, and with no entities at all nothing can be
			// looked up.
			if (!WebServicePropertyIsReferenceableType(grpcProperty, generationContextIsRenravelWebService) &&
			    serviceInformation.Entities.IsNotEmpty())
			{
				var grpcEntity =
					FindInnerGrpcEntity(grpcProperty, serviceInformation, generationContextIsRenravelWebService);

				if (grpcEntity != null)
					PopulateGrpcEntityIntoEntityDependencyMap(grpcEntity, dependencyMap, serviceInformation,
						generationContextIsRenravelWebService);
			}
		}

		private void PopulateGrpcEntityIntoEntityDependencyMap(GrpcEntity grpcEntity,
			IDictionary<GrpcEntity, HashSet<GrpcEntity>> dependencyMap,
			GrpcServiceInformation serviceInformation,
			bool generationContextIsRenravelWebService)
		{
			// The entry goes into the map before recursing, so an entity reached again, including
			// through a cycle such as A holding B and B holding A, is skipped, and the recursion
			// ends.
			if (!dependencyMap.TryGetValue(grpcEntity, out var dependency))
			{
				dependency = new HashSet<GrpcEntity>();

				dependencyMap.Add(grpcEntity, dependency);
				if (grpcEntity.BaseClass.IsNotEmpty())
				{
					// The base class is matched by exact, case-sensitive name here, unlike the
					// case-insensitive lookup in FindInnerGrpcEntity. A base that is not an entity
					// is not recorded as a dependency.
					var baseGrpcEntity = serviceInformation.Entities.FirstOrDefault(currentGrpcEntity =>
						currentGrpcEntity.Name == grpcEntity.BaseClass);

					if (baseGrpcEntity != null)
					{
						dependency.Add(baseGrpcEntity);
						PopulateGrpcEntityIntoEntityDependencyMap(baseGrpcEntity, dependencyMap,
							serviceInformation,
							generationContextIsRenravelWebService);
					}
				}

				if (grpcEntity.Properties.IsNotEmpty())
				{
					foreach (var grpcProperty in grpcEntity.Properties)
					{
						var propertyGrpcEntity = GetGrpcEntityFromGrpcPropertyIfReferenceableType(
							grpcProperty, serviceInformation,
							generationContextIsRenravelWebService);

						if (propertyGrpcEntity != null)
						{
							dependency.Add(propertyGrpcEntity);
							PopulateGrpcEntityIntoEntityDependencyMap(propertyGrpcEntity, dependencyMap,
								serviceInformation,
								generationContextIsRenravelWebService);
						}
					}
				}
			}
		}

		/// <summary>
		/// Despite the name, this returns an entity only when the property's type is not
		/// primitive-mapped; primitive types give null.
		/// </summary>
		private GrpcEntity GetGrpcEntityFromGrpcPropertyIfReferenceableType(GrpcProperty grpcProperty,
			GrpcServiceInformation serviceInformation,
			bool generationContextIsRenravelWebService)
		{
			if (!WebServicePropertyIsReferenceableType(grpcProperty,
				    generationContextIsRenravelWebService) && serviceInformation.Entities.IsNotEmpty())
				return FindInnerGrpcEntity(grpcProperty, serviceInformation,
					generationContextIsRenravelWebService);

			return null;
		}

		// this will add dependencies to higher level items but bubbling up their dependencies
		// In this sample OSP definition, ('A' depends on 'B') and ('B' depends on 'C')
		//   A
		//   |\
		//   | \
		//   B  C
		//   |
		//   C
		// This algorithm will resolve as ('A' depends on ('B' and 'C' ) and ('B' depends on 'C')
		//   A
		//   |\
		//   B-\
		//   |  \
		//   C-->C
		private void PopulateDependencyMap(Dictionary<GrpcEntity, HashSet<GrpcEntity>> dependencyMap)
		{
			// Fixed-point loop: each pass merges every dependency's set into the sets of its
			// dependents, until a pass adds nothing. Sets only grow and are bounded by the number
			// of keys, so the loop ends. For example, with a cycle A to B and B to A, both end as
			// {A, B}.
			bool haveChanges;

			do
			{
				haveChanges = false;

				foreach (var dependencyPair in dependencyMap)
				{
					var dependencies = dependencyPair.Value;

					// A snapshot is needed because UnionWith changes the set being walked.
					// Entities reached by the merge are picked up on the next pass.
					var dependenciesToUpdate = dependencies.ToList();
					foreach (var dependency in dependenciesToUpdate)
					{
						var initialCount = dependencies.Count;

						// The indexer relies on every dependency having its own key, which holds
						// because PopulateGrpcEntityIntoEntityDependencyMap registers each entity
						// it adds as a dependency.
						dependencies.UnionWith(dependencyMap[dependency]);

						var currentCount = dependencies.Count;

						if (initialCount != currentCount) haveChanges = true;
					}
				}
			} while (haveChanges);
		}

		/// <summary>
		/// Works in two phases: create a shell for every new entity, then fill in bases and
		/// properties. A property or base naming another entity in the same batch can then find its
		/// shell through FindExisting, whatever order the keys come in.
		/// </summary>
		private GrpcServiceDataTransferGenerationResult GenerateDataTransfers(
			GrpcDataTransferGenerationContext context)
		{
			// It is possible to have a null dependency entry for a method that uses all primitives for parameters
			if (context.DependencyMap.IsNotEmpty())
			{
				// Generate all the DTOs for entities 
				foreach (var entity in context.DependencyMap.Keys)
					GenerateDataTransferEntity(entity, context);

				// Initialize DTOs
				foreach (var keyValuePair in context.InitializedDataTransferMap)
				{
					// InitializedDataTransferMap holds only the shells created in this run.
					// Entities matched to existing definitions are not filled in again.
					var dataTransferDefinition = keyValuePair.Key;
					var grpcEntity = keyValuePair.Value;

					InitializeDataTransfer(dataTransferDefinition, grpcEntity, context);
				}
			}

			// The result is built even when the map is empty, so callers always get an object
			// carrying the map, the generated definitions, the errors and the warnings.
			return new GrpcServiceDataTransferGenerationResult(context.DependencyMap,
				context.GeneratedDataTransferMap,
				context.Errors,
				context.Warnings);
		}

		private void GenerateDataTransferEntity(GrpcEntity grpcEntity, GrpcDataTransferGenerationContext context)
		{
			// An entity whose contract name already matches an existing, initialized or generated
			// definition gets no new shell.
			if (FindExisting(grpcEntity.Name, context) == null)
			{
				var dataTransfer = GenerateDataTransfer(grpcEntity, context);
				context.InitializedDataTransferMap.Add(dataTransfer, grpcEntity);
			}
		}

		/// <summary>
		/// On success the definition joins GeneratedDataTransferMap and its warnings are kept. On
		/// failure only the error is recorded, the warnings are dropped and the definition is left
		/// out of the results.
		/// </summary>
		private void InitializeDataTransfer(DataTransferDefinition dataTransferDefinition,
			GrpcEntity entity,
			GrpcDataTransferGenerationContext context)
		{
			dataTransferDefinition = PopulateDataTransferDefinitionProperties(dataTransferDefinition, entity,
				context, out var populateResult, out var error, out var warnings);

			if (populateResult)
			{
				context.GeneratedDataTransferMap.Add(dataTransferDefinition, entity);

				if (warnings.IsNotEmpty()) context.Warnings.AddRange(warnings);
			}
			else
			{
				context.Errors.Add(error);
			}
		}

		private DataTransferDefinition PopulateDataTransferDefinitionProperties(
			DataTransferDefinition dataTransferDefinition,
			GrpcEntity entity,
			GrpcDataTransferGenerationContext context,
			out bool populateResult,
			out string error,
			out IList<string> warnings)
		{
			// The base is set first, and properties are filled only when the base was found. The
			// same instance is returned, with properties added before any failure still on it.
			populateResult = SetBasedOnAndRefresh(dataTransferDefinition, entity, context, out error);

			warnings = null;
			if (populateResult)
				populateResult = InitializeDataTransferProperties(dataTransferDefinition, entity, context,
					out error, out warnings);

			return dataTransferDefinition;
		}

		/// <summary>
		/// A definition without a base class always succeeds. One with a base class fails when no
		/// definition has that contract name. For example, "Order" based on "AuditedEntity" with no
		/// such definition gives "No match found for Base Name: AuditedEntity for Order".
		/// </summary>
		private bool SetBasedOnAndRefresh(IDataTransferDefinition dataTransferDefinition, GrpcEntity entity,
			GrpcDataTransferGenerationContext context,
			out string error)
		{
			var initializeResult = true;

			error = null;
			if (entity.BaseClass.IsNotEmpty())
			{
				var existingBaseDataTransferDefinition = FindExisting(entity.BaseClass, context);
				if (existingBaseDataTransferDefinition == null)
				{
					initializeResult = false;
					error = $"No match found for Base Name: {entity.BaseClass} " +
					        $"for {dataTransferDefinition.ContractName}";
				}
				else
				{
					dataTransferDefinition.BasedOn = existingBaseDataTransferDefinition;
					dataTransferDefinition.Refresh();
				}
			}

			return initializeResult;
		}


		/// <summary>
		/// Stops at the first property that cannot be resolved. The warnings list is created only
		/// when a warning first appears, so it stays null when there are none.
		/// </summary>
		private bool InitializeDataTransferProperties(IDataTransferDefinition dataTransferDefinition,
			GrpcEntity entity, GrpcDataTransferGenerationContext context,
			out string error,
			out IList<string> warnings)
		{
			var initializeResult = true;
			warnings = null;

			error = null;
			foreach (var grpcProperty in entity.Properties)
			{
				initializeResult = InitializeDataTransferProperty(grpcProperty, dataTransferDefinition,
					context, out var warning);

				if (warning.IsNotEmpty())
				{
					if (warnings.IsNullOrEmpty()) warnings = new List<string>();

					warnings.Add(warning);
				}

				if (!initializeResult)
				{
					error =
						$"Error on gRPC Definition {dataTransferDefinition.ContractName}. " +
						$"Property: {grpcProperty.Name}, Type: {grpcProperty.Type}";

					break;
				}
			}

			return initializeResult;
		}

		/// <summary>
		/// A property whose type is not primitive-mapped and matches no entity name exactly is
		/// skipped with a warning but still counts as success. Any other property fails only when
		/// ResolveTypeDefinition returns null. For example, a property of type "Foo" with no "Foo"
		/// entity is skipped.
		/// </summary>
		private bool InitializeDataTransferProperty(GrpcProperty grpcProperty,
			IDataTransferDefinition dataTransferDefinition,
			GrpcDataTransferGenerationContext context,
			out string warning)
		{
			var matchFound = false;

			warning = null;
			if (WebServiceTransferPropertyIsBogus(grpcProperty, context.ServiceInformation,
				    context.IsRenravelWebService))
			{
				matchFound = true;

				warning =
					$"Warning. Skipped unknown property on gRPC Definition {dataTransferDefinition.ContractName}. " +
					$"Property: {grpcProperty.Name}, Type: {grpcProperty.Type}";
			}
			else
			{
				// Resolution can fail, for example for an entity whose definition was never
				// generated because its own base was missing.
				var typeDefinition = ResolveTypeDefinition(grpcProperty, context);

				if (typeDefinition != null)
				{
					matchFound = true;

					var nullableProperty = IsNullableProperty(grpcProperty);

					dataTransferDefinition.Properties.AddDataTransferProperty(grpcProperty.VariableName,
						grpcProperty.Name, grpcProperty.Type,
						typeDefinition, nullableProperty, true, grpcProperty.Number);
				}
			}

			return matchFound;
		}

		/// <summary>
		/// Primitive-mapped types resolve to their platform type. Other types are unwrapped to
		/// their inner name and then resolved either as a primitive or as a lazy reference to the
		/// matching definition. Lists are wrapped last. For example, "OrderList", wrapping repeated
		/// "Order", resolves to a keyed List of the "Order" definition's Id.
		/// </summary>
		private ITypeDefinition ResolveTypeDefinition(GrpcProperty grpcProperty,
			GrpcDataTransferGenerationContext context)
		{
			ITypeDefinition typeDefinition = null;

			var isList = IsListProperty(grpcProperty, context.ServiceInformation);

			if (WebServicePropertyIsReferenceableType(grpcProperty, context.IsRenravelWebService))
			{
				// WebServicePropertyType
				typeDefinition =
					GetWebServiceTypeDefinition(grpcProperty, context.IsRenravelWebService,
						context.OperatingContext);
			}
			else
			{
				var grpcPropertyTypeName = FindInnerPropertyTypeName(grpcProperty.Type,
					context.ServiceInformation, context.IsRenravelWebService);

				// Falls back to the declared type when unwrapping gave nothing, as when a
				// wrapper's only property has neither a type nor a name.
				if (string.IsNullOrEmpty(grpcPropertyTypeName)) grpcPropertyTypeName = grpcProperty.Type;

				if (IsReferenceableType(grpcPropertyTypeName, context.IsRenravelWebService))
				{
					typeDefinition =
						GetReferenceableTypeDefinition(grpcPropertyTypeName, context.IsRenravelWebService,
							context.OperatingContext);
				}
				else
				{
					var dataTransferDefinition =
						FindExisting(grpcPropertyTypeName, context);

					if (dataTransferDefinition != null)
						typeDefinition = new LazyComplexTypeDefinition(dataTransferDefinition.Id);
				}
			}

			if (typeDefinition != null)
			{
				// The list check uses the original property, so a repeated "string" becomes a List
				// of the Text type definition.
				if (isList)
					typeDefinition =
						new LazyComplexTypeDefinition(CompoundIdentifier.CreateKeyed("List",
							typeDefinition.Id));
			}

			return typeDefinition;
		}

		private ITypeDefinition GetWebServiceTypeDefinition(GrpcProperty grpcProperty,
			bool generationContextIsRenravelWebService,
			IOperatingContext operatingContext)
		{
			return GetReferenceableTypeDefinition(grpcProperty.Type, generationContextIsRenravelWebService,
				operatingContext);
		}

		/// <summary>
		/// Returns null for an empty name, for a name found in neither table, and when the type
		/// definition service has nothing by the mapped name.
		/// </summary>
		private ITypeDefinition GetReferenceableTypeDefinition(string propertyType,
			bool generationContextIsRenravelWebService, IOperatingContext operatingContext)
		{
			ITypeDefinition typeDefinition = null;

			if (propertyType.IsNotEmpty())
			{
				var lowerCasePropertyType = propertyType.ToLower();
				// Primitive mappings are always checked. The Currency/ALDENORFile mappings apply only
				// when generating for a Renravel web service. Lookup is case-insensitive through
				// ToLower on the key, and the table keys are all lower case.
				if (!_xsdPrimitiveTypeConversions.TryGetValue(lowerCasePropertyType,
					    out var xsdPrimitiveType))
					if (generationContextIsRenravelWebService)
						_xsdSpecificTypeConversions.TryGetValue(lowerCasePropertyType, out xsdPrimitiveType);

				if (xsdPrimitiveType.IsNotEmpty())
					typeDefinition = TypeDefinitionService.Current.FindByName(xsdPrimitiveType, operatingContext);
			}

			return typeDefinition;
		}

		/// <summary>
		/// Reports a property as unresolvable when its type is neither primitive-mapped nor the
		/// exact name of an entity. When the service has no entities, nothing is reported.
		/// </summary>
		private bool WebServiceTransferPropertyIsBogus(GrpcProperty grpcProperty,
			GrpcServiceInformation serviceInformation,
			bool generationContextIsRenravelWebService)
		{
			var unknownType = true;

			if (!WebServicePropertyIsReferenceableType(grpcProperty, generationContextIsRenravelWebService) &&
			    serviceInformation.Entities.IsNotEmpty())
				unknownType =
					serviceInformation.Entities.Any(currentGrpcEntity =>
						currentGrpcEntity.Name == grpcProperty.Type);

			return !unknownType;
		}

		private bool WebServicePropertyIsReferenceableType(GrpcProperty grpcProperty,
			bool generationContextIsRenravelWebService)
		{
			return IsReferenceableType(grpcProperty.Type, generationContextIsRenravelWebService);
		}

		/// <summary>
		/// Uses the same two tables and the same Renravel-only rule as
		/// GetReferenceableTypeDefinition, so a type counted as referenceable here resolves to a
		/// type name there.
		/// </summary>
		private bool IsReferenceableType(string propertyType, bool generationContextIsRenravelWebService)
		{
			var isReferenceable = false;

			if (propertyType.IsNotEmpty())
			{
				var lowerCasePropertyType = propertyType.ToLower();
				isReferenceable = _xsdPrimitiveTypeConversions.ContainsKey(lowerCasePropertyType);

				// IsReferenceableType and GetReferenceableTypeDefinition must apply the same
				// rules, or a type counted as primitive here would fail to resolve there.
				if (!isReferenceable & generationContextIsRenravelWebService)
					isReferenceable = _xsdSpecificTypeConversions.ContainsKey(lowerCasePropertyType);
			}

			return isReferenceable;
		}

		private DataTransferDefinition GenerateDataTransfer(GrpcEntity grpcEntity,
			GrpcDataTransferGenerationContext context)
		{
			// A new GUID is created on every call and shared by the new entity definition and the
			// data transfer definition, so regenerating the same message gives a different Id.
			var library = context.ServiceReference.LibraryDefinition.LibraryDco;

			var dataTransferEntityType = GuidIdentifier.NewGuid;

			var dataTransferEntity = new DataTransferEntityDefinition(null,
				dataTransferEntityType, library);

			// The gRPC entity name becomes both the definition name and its contract name, which
			// FindExisting matches on later. The definition is tagged with the service reference's
			// category.
			var dataTransferDefinition =
				new DataTransferDefinition(grpcEntity.Name, dataTransferEntityType,
					context.ServiceReference, dataTransferEntity, library)
				{
					ContractName = grpcEntity.Name,
					ServiceTargetNamespace = grpcEntity.TargetNamespace,
					Tags = {new Tag(context.ServiceReference.Category.TagName, TagType.Category)}
				};

			return dataTransferDefinition;
		}

		private IDataTransferDefinition FindExisting(string target, GrpcDataTransferGenerationContext context)
		{
			// Searches existing definitions, then this run's shells, then the filled-in
			// definitions, and the first match wins. string Equals is an exact, case-sensitive
			// comparison.
			var matching = context.ExistingDataTransfers.FirstOrDefault(dataTansfer =>
				Equals(dataTansfer.ContractName, target));

			if (matching == null)
				matching = context.InitializedDataTransferMap.Keys.FirstOrDefault(dataTransfer =>
					Equals(dataTransfer.ContractName, target));

			if (matching == null)
				matching = context.GeneratedDataTransferMap.Keys.FirstOrDefault(dataTransfer =>
					Equals(dataTransfer.ContractName, target));

			return matching;
		}

		private bool IsListGrpcType(GrpcEntity grpcEntity)
		{
			// A wrapper is an entity with exactly one property that is repeated. For example,
			// [Items (repeated)] counts as a list, while [Items (repeated), Count] does not.
			return grpcEntity.Properties.Count == 1 && grpcEntity.Properties[0].IsList;
		}

		private string GetListType(GrpcEntity grpcEntity)
		{
			// The element type is the single property's Type, or its Name when Type is null; the
			// result is null for non-wrappers.
			return IsListGrpcType(grpcEntity) ? grpcEntity.Properties[0].Type ?? grpcEntity.Properties[0].Name : null;
		}

		private bool WebServiceInputOutputPropertyIsBogus(GrpcProperty grpcProperty)
		{
			// These are the (few) parameters in dbrest calls that we don't want as parameters
			return grpcProperty.Name == "Validations" ||
			       grpcProperty.Name == "DeletedEntities" ||
			       grpcProperty.Name == "IsEvent";
		}
		
		/// <summary>
		/// Inputs are followed by outputs. A property appearing in both adds nothing extra, because
		/// the dependency map skips entities it already holds.
		/// </summary>
		private IList<GrpcProperty> Get_GrpcPropertiesForContextMethodInputsAndOutputs(GrpcMethod grpcMethod,
			GrpcServiceInformation serviceInformation)
		{
			var selectedGrpcProperties = new List<GrpcProperty>();

			var inputProperties = DetermineInputs(grpcMethod, serviceInformation);
			if (inputProperties != null) selectedGrpcProperties.AddRange(inputProperties);

			var outputProperties = DetermineOutputs(grpcMethod, serviceInformation);
			if (outputProperties != null) selectedGrpcProperties.AddRange(outputProperties);

			return selectedGrpcProperties;
		}

		/// <summary>
		/// Topological sort by re-queueing: an entity is emitted only once every entity in its
		/// closed dependency set is already emitted, otherwise it goes to the back of the queue.
		/// This relies on PopulateGrpcEntityQueueFromUniqueEntities having put every dependency
		/// into the queue. A dependency that never reaches the queue keeps the loop spinning forever.
		/// Entities on a common cycle (each listed among the other's dependencies after closure, or
		/// an entity among its own) do not wait on each other.
		/// </summary>
		private IList<GrpcEntity> OrderByDependency(IEnumerable<GrpcEntity> uniqueEntities,
			GrpcServiceDataTransferGenerationResult dataTransferGenerationResult)
		{
			try
			{
				var sortedEntityList = new OrderedHashSet<GrpcEntity>();
				var entityQueue = PopulateGrpcEntityQueueFromUniqueEntities(uniqueEntities,
					dataTransferGenerationResult);

				while (entityQueue.Count > 0)
				{
					var readyToProcess = true;

					var entity = entityQueue.Dequeue();
					// The entity waits while any dependency is neither emitted yet nor on a cycle
					// with it. For example, with A depending on {B, C} and B on {C}, the queue [B,
					// C, A] emits C, then B, then A.
					if (dataTransferGenerationResult.DependencyMap.TryGetValue(entity,
						    out var grpcEntityDependencies)
					    && grpcEntityDependencies.IsNotEmpty()
					    && grpcEntityDependencies.Any(
						    dependency => !sortedEntityList.Contains(dependency)
						                  && !IsInCycleWith(dependency, entity, dataTransferGenerationResult)))
					{
						readyToProcess = false;
					}

					if (readyToProcess)
						sortedEntityList.Add(entity);
					else
						entityQueue.Enqueue(entity);
				}

				// Entities in the order emitted; ExtractDataTransfersInOrder later drops those
				// with no generated definition.
				return sortedEntityList.ToList();
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex,
					"retrieving gRPC entity dependencies in dependency order");
				throw;
			}
		}

		/// <summary>
		/// After closure, a mutual dependency shows up as each entity being in the other's set, so
		/// checking one direction finds the cycle.
		/// </summary>
		private static bool IsInCycleWith(GrpcEntity dependency, GrpcEntity entity,
			GrpcServiceDataTransferGenerationResult dataTransferGenerationResult)
		{
			return Equals(dependency, entity) ||
			       dataTransferGenerationResult.DependencyMap.TryGetValue(dependency, out var dependencyEntities) &&
			       dependencyEntities.Contains(entity);
		}

		/// <summary>
		/// Puts each entity's closed dependencies ahead of the entity itself, so the queue covers
		/// every dependency OrderByDependency can wait on.
		/// </summary>
		private Queue<GrpcEntity> PopulateGrpcEntityQueueFromUniqueEntities(IEnumerable<GrpcEntity> uniqueEntities,
			GrpcServiceDataTransferGenerationResult dataTransferGenerationResult)
		{
			var dependencyPriority = new OrderedHashSet<GrpcEntity>();

			foreach (var definition in uniqueEntities)
			{
				if (dataTransferGenerationResult.DependencyMap.TryGetValue(definition,
					    out var dependencyEntities))
					foreach (var dependencyEntity in dependencyEntities)
						dependencyPriority.Add(dependencyEntity);

				dependencyPriority.Add(definition);
			}

			return new Queue<GrpcEntity>(dependencyPriority);
		}

		private IList<IDataTransferDefinition> ExtractDataTransfersInOrder(
			IList<GrpcEntity> orderedGrpcEntities,
			GrpcServiceDataTransferGenerationResult dataTransferGenerationResult)
		{
			var dataTransferDefinitions = new List<IDataTransferDefinition>();

			if (orderedGrpcEntities.IsNotEmpty())
			{
				// Inverts the generated map to look definitions up by entity. ToDictionary throws
				// if two generated definitions share one entity.
				var grpcEntityToDataTransferMap = dataTransferGenerationResult.GeneratedDataTransferMap
					.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

				foreach (var grpcEntity in orderedGrpcEntities)
					if (grpcEntityToDataTransferMap.TryGetValue(grpcEntity,
						    out var currentDataTransferDefinition))
					{
						// Each definition's properties are refreshed before it is handed back in
						// order.
						currentDataTransferDefinition.RefreshProperties();
						dataTransferDefinitions.Add(currentDataTransferDefinition);
					}
			}

			return dataTransferDefinitions;
		}

		private HashSet<GrpcEntity> ExtractGeneratedGrpcEntities(
			HashSet<IIdentifierProvider> uniqueParameterTypes,
			GrpcServiceDataTransferGenerationResult dataTransferGenerationResult)
		{
			// Keeps the generated definitions that the caller's set contains, as judged by that
			// HashSet's equality, then collects their gRPC entities.
			var matchingTypes = dataTransferGenerationResult.GeneratedDataTransferMap.Keys
				.Where(uniqueParameterTypes.Contains)
				.ToHashSet();

			var entityMap = new HashSet<GrpcEntity>();

			foreach (var dataTransferDefinition in matchingTypes)
				if (dataTransferGenerationResult.GeneratedDataTransferMap.TryGetValue(dataTransferDefinition,
					    out var grpcEntity))
					entityMap.Add(grpcEntity);

			return entityMap;
		}

		// Handling these events for Reload Scenario
		private void OnProjectLoadBeginEventData(ProjectLoadBeginEventData projectLoadBeginEventData)
		{
			// A reload therefore starts with no placeholders registered and numbering back at 0.
			RemoveMissingProcessModelDefinitions();
		}

		#endregion
	}
}
