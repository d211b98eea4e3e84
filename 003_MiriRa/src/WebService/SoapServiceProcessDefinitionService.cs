/*
 * Turns SOAP service descriptions into data transfer definitions and manages stored SOAP service
 * process definitions. Callers pick a method's inputs and outputs, then generate definitions.
 * Generation builds a map from each reachable SOAP entity to all its dependencies, creates an
 * empty definition for each entity and then fills in base classes and properties, resolving types
 * through primitive maps, existing definitions and simple types. Results can be pulled out in
 * dependency order. Placeholder processes for missing ids share a map and a counter, and both are
 * reset each time a project load begins.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Common.Utility.ExternalBehavior.SoapService;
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
	/// Registered as a singleton. Current resolves that shared instance through ServiceFactory, so
	/// the placeholder map and counter are shared by every caller.
	/// </summary>
	[Singleton]
	public class SoapServiceProcessDefinitionService : ModelDefinitionServiceBase<ISoapServiceProcessDefinition>,
	                                                   ISoapServiceProcessDefinitionService
	{
		public static ISoapServiceProcessDefinitionService Current => ServiceFactory.Current.GetSingleton<ISoapServiceProcessDefinitionService>();

		#region Fields

		/// <summary>
		/// Lower-case type names that count as primitive only for Renravel web services, mapped to
		/// the simple type name. For other services, "currency" is resolved as an entity or simple
		/// type instead.
		/// </summary>
		private readonly Dictionary<string, string> renravelWebServiceComplexTypeNameToRenravelSimpleTypeNameMap;
		private readonly object                     generationLock;
		/// <summary>
		/// Placeholder definitions created by CreateMissingSoapServiceProcess, keyed by the missing
		/// id. Clearing it on project load lets the same id get a new placeholder in the next
		/// project.
		/// </summary>
		private readonly ConcurrentDictionary<Identifier, ISoapServiceProcessDefinition> idToSoapServiceProcessMap;
		/// <summary>
		/// Lower-cased WSDL primitive names mapped to Renravel simple type names. Several names can
		/// map to one target, for example "short" and "long" both give "Integer".
		/// </summary>
		private readonly Dictionary<string, string>  simpleTypeNameToRenravelSimpleTypeNameMap;
		private readonly ISoapServiceProcessDefinitionXmlSerializer soapServiceProcessDefinitionXmlSerializer;
		/// <summary>
		/// Sequence number for the next placeholder. It is read and changed only under
		/// generationLock, and reset to 0 on project load.
		/// </summary>
		private          int                                         nextMissingSoapServiceProcessId;

		#endregion

		#region Constructors

		public SoapServiceProcessDefinitionService(ISoapServiceProcessDefinitionXmlSerializer serviceProcessDefinitionXmlSerializer)
		{
			generationLock = new object();
			soapServiceProcessDefinitionXmlSerializer = serviceProcessDefinitionXmlSerializer;
			idToSoapServiceProcessMap = new ConcurrentDictionary<Identifier, ISoapServiceProcessDefinition>();

			simpleTypeNameToRenravelSimpleTypeNameMap = new Dictionary<string, string>
			                                            {
				                                            {"int", "Integer"},
				                                            {"integer", "Integer"},
				                                            {"long", "Integer"},
				                                            {"negativeinteger", "Integer"},
				                                            {"nonnegativeinteger", "Integer"},
				                                            {"nonpositiveinteger", "Integer"},
				                                            {"positiveinteger", "Integer"},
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

			renravelWebServiceComplexTypeNameToRenravelSimpleTypeNameMap = new Dictionary<string, string>
			                                                               {
				                                                               {"currency", "Currency"},
				                                                               {"nullablecurrency", "Currency"}
			                                                               };

			// Clears all placeholders, and the id counter, when a new project starts loading, so
			// nothing from the previous project remains.
			ProjectLoadBeginEvent.SubscribeUsing(HandleProjectLoadBegin);
		}

		#endregion Constructors

		#region Public Methods

		public override ModelType ModelType => ModelType.SoapServiceProcess;

		public override void Save(ISoapServiceProcessDefinition modelDefinition, IOperatingContext operatingContext)
		{
			try
			{
				Guard.NullArgument(modelDefinition, nameof(modelDefinition));
				Guard.State(modelDefinition.IsImmutable, "service process definition is immutable.");

				// A definition already registered under the same id turns the call into an update.
				// The stored instance keeps its identity and takes its state from the argument.
				var existingDefinition = FindById(modelDefinition.Id);
				var isUpdate           = false;
				if (existingDefinition == null)
				{
					existingDefinition = modelDefinition;
				}
				else
				{
					isUpdate = true;
					existingDefinition.UpdateFrom(modelDefinition, operatingContext);
				}

				// Written to storage before the in-memory registry changes. If Persist throws, the
				// registry and events are left as they were and the exception is rethrown after
				// logging.
				Persist(existingDefinition);

				if (isUpdate)
				{
					// Remove then Add re-registers the updated instance under the same id with the
					// given operating context.
					ModelDefinitions.Remove(existingDefinition.Id);
					ModelDefinitions.Add(existingDefinition.Id, existingDefinition, operatingContext);
					SoapServiceProcessUpdatedEvent.PublishEvent(new SoapServiceProcessUpdatedEventData(existingDefinition));
				}
				else
				{
					ModelDefinitions.Add(existingDefinition.Id, existingDefinition, operatingContext);
					// A newly added definition is frozen only after it has been registered and
					// persisted.
					if (!existingDefinition.IsImmutable)
					{
						existingDefinition.IsImmutable = true;
					}

					SoapServiceProcessAddedEvent.PublishEvent(new SoapServiceProcessAddedEventData(existingDefinition));
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "saving service process [{0}]", modelDefinition);
				throw;
			}
		}

		public override void Delete(IModelDefinition modelDefinition, IOperatingContext operatingContext)
		{
			try
			{
				base.Delete(modelDefinition, operatingContext);
				// The event carries the argument cast to a SOAP process. A definition of another
				// kind yields a null payload.
				SoapServiceProcessDeletedEvent.PublishEvent(new SoapServiceProcessDeletedEventData(modelDefinition as ISoapServiceProcessDefinition));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "deleting process [{0}]", modelDefinition);
				throw;
			}
		}

		/// <summary>
		/// Each DCO's XML is deserialized with its library and registered. A failure part way
		/// through logs and rethrows, and the definitions added before it stay registered.
		/// </summary>
		public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
		{

			try
			{
				foreach (var modelDefinitionDco in modelDefinitionDcos)
				{
					var soapServiceProcessDefinition = soapServiceProcessDefinitionXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library);
					ModelDefinitions.Add(soapServiceProcessDefinition.Id, soapServiceProcessDefinition, operatingContext);
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "loading service process definitions");
				throw;
			}
		}

		public ISoapServiceProcessDefinition CreateMissingSoapServiceProcess(Identifier missingModelId, LibraryDco libraryDco)
		{
			try
			{
				// GetOrAdd returns the existing placeholder for a repeated id. Otherwise the
				// factory builds a placeholder with the next sequence number and registers it with
				// the current project's context.
				return idToSoapServiceProcessMap.GetOrAdd(missingModelId, currentModelId =>
				                                                          {
					                                                          var missingSoapServiceProcess = new MissingSoapServiceProcessDefinition(currentModelId, libraryDco, GetNextMissingSoapServiceProcessId());

					                                                          ModelDefinitions.Add(currentModelId, missingSoapServiceProcess, ProjectDefinition.Current.Context);


					                                                          return missingSoapServiceProcess;
				                                                          });
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating missing soapService process for ID [{0}]", missingModelId);
				throw;
			}
		}

		public IEnumerable<IEntityDefinition> FindParameterEntities(IOperatingContext operatingContext)
		{
			try
			{
				// A HashSet removes duplicates, so an entity used by several processes, or as both
				// input and output, appears once.
				var uniqueParameterTypes = new HashSet<IEntityDefinition>();
				var soapServiceProcesses = RetrieveDefinitions(operatingContext).ToList();
				if (soapServiceProcesses.IsNotEmpty())
				{
					foreach (var soapServiceProcess in soapServiceProcesses)
					{
                        if (soapServiceProcess.InputParameterTypes.IsNotEmpty())
                        {
                            // Only parameter types whose inner type is an entity contribute; their
                            // model definitions are cast to entity definitions.
                            uniqueParameterTypes.AddRange(soapServiceProcess.InputParameterTypes.Values.Where(typeDefinition => typeDefinition.InnerTypeDefinition.IsEntity()).Select(typeDefinition => typeDefinition.InnerTypeDefinition.ModelDefinition as IEntityDefinition));
                        }

                        if (soapServiceProcess.OutputParameterTypes.IsNotEmpty())
                        {
                            uniqueParameterTypes.AddRange(soapServiceProcess.OutputParameterTypes.Values.Where(typeDefinition => typeDefinition.InnerTypeDefinition.IsEntity()).Select(typeDefinition => typeDefinition.InnerTypeDefinition.ModelDefinition as IEntityDefinition));
                        }
					}
				}

				return uniqueParameterTypes;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing all model definitions");
				throw;
			}
		}

		/// <summary>
		/// A Renravel web service wraps its parameters in one entity whose type name ends in
		/// "Inputs". That entity's properties, minus the excluded built-in ones, become the inputs.
		/// Other services use the method's inputs directly. Null is returned when either argument
		/// is null or no wrapper entity is found.
		/// </summary>
		public IList<SoapProperty> DetermineInputs(SoapMethod soapMethod, SoapServiceInformation serviceInformation)
		{
			try
			{
				IList<SoapProperty> inputs = null;

				if (soapMethod != null && serviceInformation != null)
				{
					if (IsRenravelWebService(serviceInformation))
					{
						var inputsType = soapMethod.Inputs.FirstOrDefault(parameter => parameter.Type.EndsWith("Inputs"));
						if (inputsType != null)
						{
							var matchingEntity = serviceInformation.SoapEntities.FirstOrDefault(entity => entity.Name == inputsType.Type);
							if (matchingEntity != null)
							{
								// For a parameter typed "OrderInputs", the entity named
								// "OrderInputs" is found and its properties are returned, except
								// "Validations" and "DeletedEntities".
								inputs = matchingEntity.SoapProperties.Where(p=>!ShouldBeExcludedFromBuiltInALDENORMethodInput(p)).ToList();
							}
						}
					}
                    else
                    {
                        inputs = soapMethod.Inputs;
                    }
                }

				return inputs;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining inputs for Renravel Web Service [{0}]", soapMethod != null ? soapMethod.Name : string.Empty);
				throw;
			}
		}

		/// <summary>
		/// Mirrors DetermineInputs, with the "Outputs" suffix. The result starts as an empty list,
		/// so the no-match cases return an empty list rather than null.
		/// </summary>
		public IList<SoapProperty> DetermineOutputs(SoapMethod soapMethod, SoapServiceInformation serviceInformation)
		{
			try
			{
				IList<SoapProperty> outputs = new List<SoapProperty>();

				if (soapMethod != null && serviceInformation != null)
				{
					if (IsRenravelWebService(serviceInformation))
					{
						var outputType = soapMethod.Outputs.FirstOrDefault(parameter => parameter.Type.EndsWith("Outputs"));
						if (outputType != null)
						{
							var matchingEntity = serviceInformation.SoapEntities.FirstOrDefault(entity => entity.Name == outputType.Type);
							if (matchingEntity != null)
							{
								outputs = matchingEntity.SoapProperties.Where(p => !ShouldBeExcludedFromBuiltInALDENORMethodInput(p)).ToList();
							}
						}
					}
                    else
                    {
                        outputs = soapMethod.Outputs;
                    }
				}


				return outputs;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining inputs for Renravel Web Service [{0}]", soapMethod != null ? soapMethod.Name : string.Empty);
				throw;
			}
		}

		public SoapServiceDataTransferGenerationResult GenerateDataTransferDefinitions(SoapMethod soapMethod, IServiceReferenceDefinition serviceReference, SoapServiceInformation serviceInformation, IOperatingContext operatingContext)
		{
			try
			{
				// Holds everything for one generation run: the method, the service description,
				// the target reference, and whether Renravel-only primitives apply. The helpers
				// below fill in the dependency map and the definition maps.
				var generationContext = new SoapDataTransferGenerationContext
				                        {
					                        Method = soapMethod,
					                        ServiceInformation = serviceInformation,
					                        ServiceReference = serviceReference,
					                        OperatingContext = operatingContext,
					                        IsRenravelWebService = IsRenravelWebService(serviceInformation)
				                        };

				// The dependency map must be built first, because its keys are the entities that
				// generation turns into definitions.
				DetermineSoapEntityDependencyMap(generationContext);
				return GenerateDataTransferDefinitions(generationContext);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "generating data transfers");
				throw;
			}
		}

		public bool IsNullableProperty(SoapProperty soapProperty)
		{
			try
			{
				// The wrapper lets nullability be looked up in one place during property creation.
				// A null property throws when its name is read for the log message.
				return soapProperty.IsNullable;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if property is nullable [{0}]", soapProperty.Name);
				throw;
			}
		}

		public bool IsListProperty(SoapProperty soapProperty, SoapServiceInformation serviceInformation)
		{
			try
			{
				// A property is a list if it is flagged as one, or if its type names a wrapper
				// entity with a single unbounded element.
				var isList = soapProperty.IsList;
				if (!soapProperty.IsList)
				{
					var matchingSoapEntity = serviceInformation.SoapEntities.FirstOrDefault(currentSoapEntity => currentSoapEntity.Name == soapProperty.Type);
					if (matchingSoapEntity != null)
					{
						isList = IsClassAListProperty(matchingSoapEntity);
					}
				}

				return isList;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if property is a List property [{0}]", soapProperty.Name);
				throw;
			}
		}

		/// <summary>
		/// Resolves the type name a property really carries. A list wrapper gives its element type,
		/// and an entity that extends a primitive gives that primitive. Anything else, including
		/// names with no matching entity, comes back unchanged. For example, an entity "Amount"
		/// with base class "decimal" gives "decimal".
		/// </summary>
		public string FindInnerPropertyTypeName(string soapPropertyType, SoapServiceInformation serviceInformation, bool generationContextIsRenravelWebService)
		{
			try
			{
				var innerSoapEntity = serviceInformation.SoapEntities.FirstOrDefault(currentSoapEntity => currentSoapEntity.Name == soapPropertyType);
				if (innerSoapEntity != null)
				{
					if (IsClassAListProperty(innerSoapEntity))
					{
						return GetListPropertyType(innerSoapEntity);
					}
					else if (!string.IsNullOrEmpty(innerSoapEntity.BaseClass) && IsPrimitiveSoapType(innerSoapEntity.BaseClass, generationContextIsRenravelWebService))
					{
						return innerSoapEntity.BaseClass;
					}
				}

				return soapPropertyType;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding inner SOAP entity for [{0}]", soapPropertyType);
				throw;
			}
		}

		/// <summary>
		/// Returns the entity that a property's values are built from. A list wrapper gives its
		/// element entity, which is null when the element is primitive. An entity based on a
		/// primitive gives null, and an ordinary entity gives itself.
		/// </summary>
		public SoapEntity FindInnerSoapEntity(SoapProperty soapProperty, SoapServiceInformation serviceInformation, bool generationContextIsRenravelWebService)
		{
			try
			{
				var innerSoapEntity = serviceInformation.SoapEntities.FirstOrDefault(currentSoapEntity => currentSoapEntity.Name == soapProperty.Type);
				if (innerSoapEntity != null)
				{
					if (IsClassAListProperty(innerSoapEntity))
					{
						var listType = GetListPropertyType(innerSoapEntity);
						return serviceInformation.SoapEntities.FirstOrDefault(currentSoapEntity => currentSoapEntity.Name == listType);
					}
					else if (!string.IsNullOrEmpty(innerSoapEntity.BaseClass) && IsPrimitiveSoapType(innerSoapEntity.BaseClass, generationContextIsRenravelWebService))
					{
						return null;
					}

					return innerSoapEntity;
				}

				return null;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding inner SOAP entity for [{0}]", soapProperty.Name);
				throw;
			}
		}

		/// <summary>
		/// Generated definitions are filtered to the given parameter types, the matching entities
		/// are ordered after their dependencies, and the definitions are mapped back. The result is
		/// null when there is no type or no result.
		/// </summary>
		public IList<IDataTransferDefinition> ExtractGeneratedDataTransferDefinitionsInDependencyOrder(HashSet<IIdentifierProvider> uniqueParameterTypes, SoapServiceDataTransferGenerationResult dataTransferGenerationResult)
		{
			try
			{
				IList<IDataTransferDefinition> dataTransferDefinitions = null;

				if (uniqueParameterTypes.IsNotEmpty() && dataTransferGenerationResult != null)
				{
					var soapEntities              = DetermineSoapEntitiesFromDataTransferDefinitions(uniqueParameterTypes, dataTransferGenerationResult);
					var soapEntitiesInDependencyOrder = OrderSoapEntitiesByDependencyOrder(soapEntities, dataTransferGenerationResult);
					dataTransferDefinitions       = MapSoapEntitiesToDataTransferDefinitions(soapEntitiesInDependencyOrder, dataTransferGenerationResult);
				}

				return dataTransferDefinitions;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "extracting ordered data transfer definitions");
				throw;
			}
		}

		public override void Persist(ISoapServiceProcessDefinition serviceProcessDefinition)
		{
			try
			{
				// The XML form is written to the path taken from the definition's persistence
				// details.
				Persist(soapServiceProcessDefinitionXmlSerializer.Serialize(serviceProcessDefinition), serviceProcessDefinition.PersistencePathDetails.GetPersistencePath());
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "persisting [{0}]", serviceProcessDefinition);
				throw;
			}
		}

		#endregion Public Methods

		#region Utility Methods

		/// <summary>
		/// Post-increment under the lock gives each caller a distinct number: the first caller gets
		/// 0, then 1, and so on.
		/// </summary>
		private int GetNextMissingSoapServiceProcessId()
		{
			lock (generationLock)
			{
				return nextMissingSoapServiceProcessId++;
			}
		}

		private void RemoveAllSoapServiceProcessDefinitions()
		{
			// Only placeholder definitions are removed from the registry. Definitions loaded or
			// saved normally are left alone.
			foreach (var soapServiceProcessDefinition in idToSoapServiceProcessMap.Values)
			{
				RemoveDefinition(soapServiceProcessDefinition);
			}

			// Resetting the counter before clearing the map means placeholders in the next project
			// are numbered from 0 again.
			ResetGenerationPID();
			idToSoapServiceProcessMap.Clear();
		}

		private void ResetGenerationPID()
		{
			lock (generationLock)
			{
				nextMissingSoapServiceProcessId = 0;
			}
		}

		/// <summary>
		/// Every input and output property is a starting point. Each non-primitive property adds
		/// its entity and, recursively, everything that entity refers to. The direct dependencies
		/// are then widened to full transitive sets before the map is stored on the context.
		/// </summary>
		private void DetermineSoapEntityDependencyMap(SoapDataTransferGenerationContext generationContext)
		{
			var inputsToUse = DetermineInputOutputPropertiesToCheckForDependency(generationContext.Method, generationContext.ServiceInformation);
			var dependentSoapEntitiesMap = new Dictionary<SoapEntity, HashSet<SoapEntity>>();

			if (inputsToUse.IsNotEmpty())
			{
				foreach (var inputProperty in inputsToUse)
				{
					AttemptAddDependentTypesToDependencyMap(inputProperty, dependentSoapEntitiesMap, generationContext.ServiceInformation, generationContext.IsRenravelWebService);
				}
			}

			UpdateDependencyMapToIncludeAllDependencies(dependentSoapEntitiesMap);
			generationContext.DependencyMap = dependentSoapEntitiesMap;
		}

		private void AttemptAddDependentTypesToDependencyMap(SoapProperty soapProperty, IDictionary<SoapEntity, HashSet<SoapEntity>> dependentSoapEntitiesMap, SoapServiceInformation serviceInformation, bool generationContextIsRenravelWebService)
		{
			if (!IsPrimitiveSoapType(soapProperty, generationContextIsRenravelWebService) && serviceInformation.SoapEntities.IsNotEmpty())
			{
				var innerSoapEntity = FindInnerSoapEntity(soapProperty, serviceInformation, generationContextIsRenravelWebService);
				if (innerSoapEntity != null)
				{
					AddSoapEntityToDependencyMap(innerSoapEntity, dependentSoapEntitiesMap, serviceInformation, generationContextIsRenravelWebService);
				}
			}
		}

		/// <summary>
		/// An entity is added as a key before its dependencies are followed. A cycle such as A to B
		/// to A therefore stops at the second visit instead of recursing forever. Each dependency
		/// recorded in a set is also added as a key, which the closure step relies on when it
		/// indexes the map.
		/// </summary>
		private void AddSoapEntityToDependencyMap(SoapEntity soapEntity, IDictionary<SoapEntity, HashSet<SoapEntity>> dependentSoapEntitiesMap, SoapServiceInformation serviceInformation, bool generationContextIsRenravelWebService)
		{
			if (!dependentSoapEntitiesMap.TryGetValue(soapEntity, out var dependenceMap))
			{
				dependenceMap = new HashSet<SoapEntity>();
				dependentSoapEntitiesMap.Add(soapEntity, dependenceMap);

				/* Add BaseClass depedencies */
				if (soapEntity.BaseClass.IsNotEmpty())
				{
					// A base class with no entity of that name, such as a primitive base, adds no
					// dependency here.
					var baseClass = serviceInformation.SoapEntities.FirstOrDefault(currentSoapEntity => currentSoapEntity.Name == soapEntity.BaseClass);
					if (baseClass != null)
					{
						dependenceMap.Add(baseClass);
						AddSoapEntityToDependencyMap(baseClass, dependentSoapEntitiesMap, serviceInformation, generationContextIsRenravelWebService);
					}
				}

				/* Add existing property dependencies*/
				if (soapEntity.SoapProperties.IsNotEmpty())
				{
					foreach (var property in soapEntity.SoapProperties)
					{
						var innerEntity = GetInnerEntityDataTransferDefinition(property, serviceInformation, generationContextIsRenravelWebService);
						if (innerEntity != null)
						{
							dependenceMap.Add(innerEntity);
							AddSoapEntityToDependencyMap(innerEntity, dependentSoapEntitiesMap, serviceInformation, generationContextIsRenravelWebService);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives the entity a property depends on, or null for primitive types, unknown entities,
		/// primitive list elements or an empty entity list.
		/// </summary>
		private SoapEntity GetInnerEntityDataTransferDefinition(SoapProperty soapProperty, SoapServiceInformation serviceInformation, bool generationContextIsRenravelWebService)
		{
			if (!IsPrimitiveSoapType(soapProperty, generationContextIsRenravelWebService) && serviceInformation.SoapEntities.IsNotEmpty())
			{
				return FindInnerSoapEntity(soapProperty, serviceInformation, generationContextIsRenravelWebService);
			}

			return null;
		}

		/// <summary>
		/// Repeats passes until no set grows. With A depending on B and B depending on C, the first
		/// pass adds C to A's set and the next pass changes nothing. In a cycle an entity ends up
		/// containing itself. ToList takes a snapshot so the set can grow while it is being walked,
		/// and the indexer is safe because every dependency is a key.
		/// </summary>
		private void UpdateDependencyMapToIncludeAllDependencies(Dictionary<SoapEntity, HashSet<SoapEntity>> dependentSoapEntitiesMap)
		{
			bool aDependencyWasAdded;
			do
			{
				aDependencyWasAdded = false;
				foreach (var dependencyPair in dependentSoapEntitiesMap)
				{
					var currentDependencies = dependencyPair.Value;
					foreach (var currentDependency in currentDependencies.ToList())
					{
						var currentCount = currentDependencies.Count;
						currentDependencies.UnionWith(dependentSoapEntitiesMap[currentDependency]);
						var nextCount    = currentDependencies.Count;
						if (currentCount != nextCount)
						{
							aDependencyWasAdded = true;
						}
					}
				}
			} while (aDependencyWasAdded);
		}

		private SoapServiceDataTransferGenerationResult GenerateDataTransferDefinitions(SoapDataTransferGenerationContext generationContext)
		{
			// Two phases: every entity first gets an empty definition, and only then are base
			// classes and property types filled in. Filling in needs to find the empty definitions
			// of other entities by contract name.
			if (generationContext.DependencyMap.IsNotEmpty())
			{
				foreach (var dependentSoapEntity in generationContext.DependencyMap.Keys)
				{
					AddInitialDataTransferDefinition(dependentSoapEntity, generationContext);
				}
				foreach (var pair in generationContext.InitializedDataTransferMap)
				{
					PopulateDataTransferDefinitionProperties(pair.Key, pair.Value, generationContext);
				}
			}

			return new SoapServiceDataTransferGenerationResult(generationContext.DependencyMap, generationContext.GeneratedDataTransferMap, generationContext.Errors, generationContext.Warnings);
		}

		/// <summary>
		/// An entity whose name already matches an existing, initialized or generated definition
		/// gets no new definition, and the match is reused when types are resolved.
		/// </summary>
		private void AddInitialDataTransferDefinition(SoapEntity dependentSoapEntity, SoapDataTransferGenerationContext generationContext)
		{
			if (DetermineExistingDataTransferDefinition(dependentSoapEntity.Name, generationContext) == null)
			{
				var initialDataTransferDefinition = CreateInitialDataTransferDefinition(dependentSoapEntity, generationContext);

				generationContext.InitializedDataTransferMap.Add(initialDataTransferDefinition,dependentSoapEntity);
			}
		}

		/// <summary>
		/// The base class is resolved before properties are added. A failure in either step records
		/// one error, and the definition is left out of the generated map. Warnings are kept only
		/// for definitions that succeed.
		/// </summary>
		private void PopulateDataTransferDefinitionProperties(DataTransferDefinition initializedDataTransferDefinition, SoapEntity soapEntity, SoapDataTransferGenerationContext generationContext)
		{
			var wasSuccessful = PopulateEssentials(initializedDataTransferDefinition, soapEntity, generationContext, out var errorMessage);
			IList<string> warningMessages = null;
			if (wasSuccessful)
			{
				wasSuccessful = PopulateDataTransferProperties(soapEntity, generationContext, initializedDataTransferDefinition, out errorMessage, out warningMessages);
			}

			if (wasSuccessful)
			{
				generationContext.GeneratedDataTransferMap.Add(initializedDataTransferDefinition, soapEntity);

				if (warningMessages.IsNotEmpty())
				{
					generationContext.Warnings.AddRange(warningMessages);
				}
			}
			else
			{
				generationContext.Errors.Add(errorMessage);
			}
        }

        #region Dependency Ordering
        /// <summary>
        /// Emits entities so that each one comes after all of its dependencies. An entity whose
        /// dependencies are not placed yet goes back to the end of the queue. An entity does not
        /// wait for itself or for an entity that also depends on it.
        /// </summary>
        private IList<SoapEntity> OrderSoapEntitiesByDependencyOrder(IEnumerable<SoapEntity> soapEntities, SoapServiceDataTransferGenerationResult dataTransferGenerationResult)
        {
	        try
	        {
		        var orderedByNoDependencies           = new OrderedHashSet<SoapEntity>();
		        var entitiesWithNoDependenciesToCheck = DetermineAllEntitiesToCheckInDependencyOrder(soapEntities, dataTransferGenerationResult);

		        while (entitiesWithNoDependenciesToCheck.Count > 0)
		        {
			        var addEntity = true;
			        var current   = entitiesWithNoDependenciesToCheck.Dequeue();

			        if (dataTransferGenerationResult.DependencyMap.TryGetValue(current, out var dependencies) && dependencies.IsNotEmpty())
			        {
				        // A dependency blocks the entity only if it is not the entity itself, is
				        // not placed yet, and does not depend back on the entity. Two entities in
				        // a cycle therefore do not wait on each other.
				        if (dependencies.Any(dependency => !Equals(dependency, current)
				                                           && !orderedByNoDependencies.Contains(dependency)
				                                           && !(dataTransferGenerationResult.DependencyMap.TryGetValue(dependency, out var dependencyDependencies) && dependencyDependencies.Contains(current))))
				        {
					        addEntity = false;
				        }
			        }

			        if (addEntity)
			        {
				        orderedByNoDependencies.Add(current);
			        }
			        else
			        {
				        // A blocked entity goes back to the end of the queue. For a queue of A
				        // then B, where A depends on B, A is moved behind B, B is placed, and then
				        // A is placed.
				        entitiesWithNoDependenciesToCheck.Enqueue(current);
			        }
		        }

		        return orderedByNoDependencies.ToList();
	        }
	        catch (Exception exception)
	        {
		        ExceptionLogger.LogException(exception, "retrieving SOAP entity dependencies in dependency order");
		        throw;
	        }
        }

        /// <summary>
        /// The queue holds the given entities and all their dependencies, each once, with
        /// dependencies listed before the entity that needs them. The dependency sets are already
        /// transitive, so every dependency that can block an entity is in the queue.
        /// </summary>
        private Queue<SoapEntity> DetermineAllEntitiesToCheckInDependencyOrder(IEnumerable<SoapEntity> soapEntities, SoapServiceDataTransferGenerationResult dataTransferGenerationResult)
        {
	        var initialSet = new OrderedHashSet<SoapEntity>();

	        foreach (var soapEntity in soapEntities)
	        {
		        if (dataTransferGenerationResult.DependencyMap.TryGetValue(soapEntity, out var directDependencies))
		        {
			        foreach (var indirectDependency in directDependencies)
			        {
				        initialSet.Add(indirectDependency);
			        }
		        }

		        initialSet.Add(soapEntity);
	        }

	        return new Queue<SoapEntity>(initialSet);
        }

        private IList<IDataTransferDefinition> MapSoapEntitiesToDataTransferDefinitions(IList<SoapEntity> soapEntitiesInOrder, SoapServiceDataTransferGenerationResult dataTransferGenerationResult)
        {
	        var dataTransferDefinitions = new List<IDataTransferDefinition>();

	        if (soapEntitiesInOrder.IsNotEmpty())
	        {
		        // The generated map is inverted, from entity to definition. Ordered entities that
		        // have no generated definition, such as dependencies that matched existing
		        // definitions, are dropped from the result.
		        var reverseMap = dataTransferGenerationResult.GeneratedDataTransferMap.ToDictionary(generatedDataTransferPair => generatedDataTransferPair.Value, generatedDataTransferPair => generatedDataTransferPair.Key);

		        foreach (var soapEntity in soapEntitiesInOrder)
		        {
			        if (reverseMap.TryGetValue(soapEntity, out var dataTransfer))
			        {
				        // Properties are refreshed before each definition is returned, after
				        // generation has finished for every definition.
				        dataTransfer.RefreshProperties();
				        dataTransferDefinitions.Add(dataTransfer);
			        }
		        }
	        }

	        return dataTransferDefinitions;
        }

        private HashSet<SoapEntity> DetermineSoapEntitiesFromDataTransferDefinitions(HashSet<IIdentifierProvider> uniqueParameterTypes, SoapServiceDataTransferGenerationResult dataTransferGenerationResult)
        {
	        var intersectWithDataTransferDefinitions =
		        dataTransferGenerationResult.GeneratedDataTransferMap.Keys.Where(uniqueParameterTypes.Contains).ToHashSet();

	        var soapEntities = new HashSet<SoapEntity>();
	        foreach (var dataTransferDefinition in intersectWithDataTransferDefinitions)
	        {
		        if (dataTransferGenerationResult.GeneratedDataTransferMap.TryGetValue(dataTransferDefinition, out var soapEntity))
		        {
			        soapEntities.Add(soapEntity);
		        }
	        }

	        return soapEntities;
        }
        #endregion

        #region Generation Minors

        /// <summary>
        /// An entity without a base class always succeeds. Otherwise the base must match a
        /// definition by contract name, or the whole definition fails with an error naming the
        /// base.
        /// </summary>
        private bool PopulateEssentials(IDataTransferDefinition initializedDataTransferDefinition, SoapEntity soapEntity, SoapDataTransferGenerationContext generationContext, out string errorMessage)
        {
            var wasSuccessful = true;
            errorMessage = null;
            if (soapEntity.BaseClass.IsNotEmpty())
            {
                var matchingBaseClass = DetermineExistingDataTransferDefinition(soapEntity.BaseClass, generationContext);
                if (matchingBaseClass == null)
                {
                    wasSuccessful = false;
					errorMessage = string.Format("No match found for Base Name: {0} for {1}", soapEntity.BaseClass, initializedDataTransferDefinition.ContractName);
                }
                else
                {
                    // Refresh runs after BasedOn is set, so the definition takes the base before
                    // its own properties are added.
                    initializedDataTransferDefinition.BasedOn = matchingBaseClass;
                    initializedDataTransferDefinition.Refresh();
                }
            }

            return wasSuccessful;
        }

        private bool PopulateDataTransferProperties(SoapEntity soapEntity, SoapDataTransferGenerationContext generationContext, IDataTransferDefinition initializedDataTransferDefinition, out string errorMessage, out IList<string> warningMessages)
        {
            var wasSuccessful = true;
            errorMessage    = null;
            warningMessages = null;

            // Stops at the first property whose type cannot be resolved, so properties after it
            // are not added. A skipped property adds a warning and does not stop the loop.
            foreach (var soapProperty in soapEntity.SoapProperties)
            {
                var warningMessage = string.Empty;
                wasSuccessful = CreateAndAddProperty(soapProperty, initializedDataTransferDefinition, generationContext, out warningMessage);

                if (warningMessage.IsNotEmpty())
                {
                    if (warningMessages.IsNullOrEmpty())
                    {
                        warningMessages = new List<string>();
                    }

                    warningMessages.Add(warningMessage);
                }

                if (!wasSuccessful)
                {
					errorMessage = string.Format("Error on SOAP Definition {0}. Property: {1}, Type: {2}", initializedDataTransferDefinition.ContractName, soapProperty.Name, soapProperty.Type);
                    break;
                }
            }

            return wasSuccessful;
        }

        private bool CreateAndAddProperty(SoapProperty soapProperty, IDataTransferDefinition initializedDataTransferDefinition, SoapDataTransferGenerationContext generationContext, out string warningMessage)
        {
            var success = false;
            warningMessage = null;

            // A non-primitive type that names no known entity or simple type is skipped with a
            // warning and still counts as success.
            if (ShouldBeSkipped(soapProperty, generationContext.ServiceInformation,generationContext.IsRenravelWebService))
	        {
				warningMessage = string.Format("Warning. Skipped unknown property on SOAP Definition {0}. Property: {1}, Type: {2}", initializedDataTransferDefinition.ContractName, soapProperty.Name, soapProperty.Type);
				success = true;
				return success;
			}

			var typeDefinition = DetermineTypeDefinition(soapProperty, generationContext, out var transitiveSimpleType);
            if (typeDefinition != null)
            {
                success = true;
                var propertyIsNullable = IsNullableProperty(soapProperty);

                // The type name comes from a simple type's base when one was used for resolution,
                // for example "string" for a simple type built on it. Otherwise it is the
                // property's own type.
                initializedDataTransferDefinition.Properties
                                             .AddDataTransferProperty(soapProperty.VariableName, soapProperty.Name, transitiveSimpleType != null ? transitiveSimpleType.Base : soapProperty.Type, typeDefinition, propertyIsNullable);
            }

            return success;
        }

        /// <summary>
        /// Tries in order: a primitive property type; the inner type name as a primitive; an
        /// existing or pending definition; then a named simple type, resolved through its base as a
        /// primitive or as a definition. If nothing matches, null is returned and the caller
        /// records an error.
        /// </summary>
        private ITypeDefinition DetermineTypeDefinition(SoapProperty property, SoapDataTransferGenerationContext generationContext, out SoapSimpleType simpleType)
        {
            simpleType = null;
	        ITypeDefinition typeDefinition = null;
	        // Checked before the element type is resolved, because the inner resolution loses the
	        // fact that the type was a list.
	        var isListProperty = IsListProperty(property, generationContext.ServiceInformation);

	        if (IsPrimitiveSoapType(property, generationContext.IsRenravelWebService))
	        {
		        typeDefinition = DetermineTypeDefinitionFromPrimitive(property, generationContext.IsRenravelWebService, generationContext.OperatingContext);
	        }
	        else
	        {
				var innerPropertyTypeName = FindInnerPropertyTypeName(property.Type, generationContext.ServiceInformation, generationContext.IsRenravelWebService);
				// An empty inner name can only come from a list wrapper whose element has neither
				// type nor name, so the declared type is used instead.
				if (string.IsNullOrEmpty(innerPropertyTypeName))
				{
					innerPropertyTypeName = property.Type;
				}

				if (IsPrimitiveSoapType(innerPropertyTypeName, generationContext.IsRenravelWebService))
		        {
			        typeDefinition = DetermineTypeDefinitionFromPrimitive(innerPropertyTypeName, generationContext.IsRenravelWebService, generationContext.OperatingContext);
		        }
		        else
		        {
			        var dataTransferDefinition = DetermineExistingDataTransferDefinition(innerPropertyTypeName, generationContext);
			        if (dataTransferDefinition != null)
			        {
				        // Referred to by id lazily, because the target may still be an empty
				        // definition being filled in during this run.
				        typeDefinition = new LazyComplexTypeDefinition(dataTransferDefinition.Id);
			        }
			        else if (generationContext.ServiceInformation.SoapSimpleTypes.IsNotEmpty())
			        {
				        simpleType = generationContext.ServiceInformation.SoapSimpleTypes.FirstOrDefault(currentSimpleType => string.Equals(currentSimpleType.Name, innerPropertyTypeName));
				        if (simpleType != null)
				        {
					        if (IsPrimitiveSoapType(simpleType.Base, generationContext.IsRenravelWebService))
					        {
						        typeDefinition = DetermineTypeDefinitionFromPrimitive(simpleType.Base, generationContext.IsRenravelWebService, generationContext.OperatingContext);
					        }
					        else
					        {
						        var innerDataTransferDefinition = DetermineExistingDataTransferDefinition(simpleType.Base, generationContext);
						        if (innerDataTransferDefinition != null)
						        {
							        typeDefinition = new LazyComplexTypeDefinition(innerDataTransferDefinition.Id);
						        }
					        }
				        }
			        }
		        }
	        }

	        if (typeDefinition != null)
	        {
		        if (isListProperty)
		        {
			        // Any resolved element type is wrapped in a List type keyed by the element's
			        // id, whatever kind of type it is.
			        typeDefinition = new LazyComplexTypeDefinition(CompoundIdentifier.CreateKeyed("List", typeDefinition.Id));
		        }
	        }

	        return typeDefinition;
        }

        private ITypeDefinition DetermineTypeDefinitionFromPrimitive(SoapProperty property, bool isRenravelWebService, IOperatingContext operatingContext)
        {
	        return DetermineTypeDefinitionFromPrimitive(property.Type, isRenravelWebService, operatingContext);
        }

        /// <summary>
        /// Lookup is by lower-cased name in the general map first, then in the Renravel-only map
        /// for those services. For example, "DateTime" gives "Date", and "Currency" gives
        /// "Currency" only for a Renravel service. An unknown name gives null.
        /// </summary>
        private ITypeDefinition DetermineTypeDefinitionFromPrimitive(string primitive, bool isRenravelWebService, IOperatingContext operatingContext)
        {
	        ITypeDefinition typeDefinition = null;
	        if (primitive.IsNotEmpty())
	        {
		        var wsdlType = primitive.ToLower();
		        if (!simpleTypeNameToRenravelSimpleTypeNameMap.TryGetValue(wsdlType, out var renravelSimpleTypeName))
		        {
			        if (isRenravelWebService)
			        {
				        renravelWebServiceComplexTypeNameToRenravelSimpleTypeNameMap.TryGetValue(wsdlType, out renravelSimpleTypeName);
			        }
		        }

		        if (renravelSimpleTypeName.IsNotEmpty())
		        {
			        typeDefinition = TypeDefinitionService.Current.FindByName(renravelSimpleTypeName, operatingContext);
		        }
	        }

	        return typeDefinition;
        }

		#endregion

		#region CRUD For Major Objects

		/// <summary>
		/// The definition and its entity definition share one new Guid id. The definition is tagged
		/// with the service reference's category and named after the entity for both display and
		/// contract.
		/// </summary>
		private DataTransferDefinition CreateInitialDataTransferDefinition(SoapEntity soapEntity, SoapDataTransferGenerationContext generationContext)
		{
			var library = generationContext.ServiceReference.LibraryDefinition.LibraryDco;

			var dataTransferIdentifier   = GuidIdentifier.NewGuid;
			var dataTransferPropertiesDefinition = new DataTransferEntityDefinition(null, dataTransferIdentifier, library);

			return new DataTransferDefinition(soapEntity.Name, dataTransferIdentifier, generationContext.ServiceReference, dataTransferPropertiesDefinition, library)
			       {
				       ContractName = soapEntity.Name,
				       ServiceTargetNamespace = soapEntity.TargetNamespace,
				       Tags =
				       {
					       new Tag(generationContext.ServiceReference.Category.TagName, TagType.Category)
				       }
			       };
		}

		/// <summary>
		/// Searches existing transfers, then empty definitions from this run, then completed ones,
		/// matching the contract name with case-sensitive string equality.
		/// </summary>
		private IDataTransferDefinition DetermineExistingDataTransferDefinition(string typeName, SoapDataTransferGenerationContext generationContext)
		{
			var existingDefinition = generationContext.ExistingDataTransfers.FirstOrDefault(dataTansfer => Equals(dataTansfer.ContractName, typeName));
			if (existingDefinition == null)
			{
				existingDefinition = generationContext.InitializedDataTransferMap.Keys.FirstOrDefault(dataTransfer => Equals(dataTransfer.ContractName, typeName));
			}

			if (existingDefinition == null)
			{
				existingDefinition = generationContext.GeneratedDataTransferMap.Keys.FirstOrDefault(dataTransfer => Equals(dataTransfer.ContractName, typeName));
			}

			return existingDefinition;
		}

		#endregion

		#region Boolean Logic Checks

		/// <summary>
		/// A wrapper entity has exactly one property whose maximum occurrences is "unbounded". An
		/// entity with two properties never counts, even if one of them is unbounded.
		/// </summary>
		private bool IsClassAListProperty(SoapEntity soapEntity)
		{
			return soapEntity.SoapProperties.Count == 1 && soapEntity.SoapProperties[0].MaximumOccurrences == "unbounded";
		}

		private string GetListPropertyType(SoapEntity soapEntity)
		{
			// The element type is the single property's type, or its name when the type is null. A
			// non-wrapper entity gives null.
			return IsClassAListProperty(soapEntity) ? soapEntity.SoapProperties[0].Type ?? soapEntity.SoapProperties[0].Name : null;
		}

		private bool IsPrimitiveSoapType(SoapProperty soapProperty, bool generationContextIsRenravelWebService)
		{
			return IsPrimitiveSoapType(soapProperty.Type, generationContextIsRenravelWebService);
		}

		/// <summary>
		/// The check ignores case. Null or empty names are never primitive.
		/// </summary>
		private bool IsPrimitiveSoapType(string soapTypeName, bool generationContextIsRenravelWebService)
		{
			var isPrimitiveSoapType = false;
			if (soapTypeName.IsNotEmpty())
			{
				var wsdlType = soapTypeName.ToLower();

				isPrimitiveSoapType = simpleTypeNameToRenravelSimpleTypeNameMap.ContainsKey(wsdlType);
				if (!isPrimitiveSoapType && generationContextIsRenravelWebService)
				{
					isPrimitiveSoapType = renravelWebServiceComplexTypeNameToRenravelSimpleTypeNameMap.ContainsKey(wsdlType);
				}
			}

			return isPrimitiveSoapType;
		}

		#endregion

		#region List Manipulation

		/// <summary>
		/// Inputs come before outputs, and a null input list from DetermineInputs is treated as
		/// empty.
		/// </summary>
		private IList<SoapProperty> DetermineInputOutputPropertiesToCheckForDependency(SoapMethod soapMethod, SoapServiceInformation serviceInformation)
		{
			var propertiesToCheckForDependency = new List<SoapProperty>();
			var inputs = DetermineInputs(soapMethod, serviceInformation);
			if (inputs.IsNotEmpty())
			{
				propertiesToCheckForDependency.AddRange(inputs);
			}

			var outputs = DetermineOutputs(soapMethod, serviceInformation);
			if (outputs.IsNotEmpty())
			{
				propertiesToCheckForDependency.AddRange(outputs);
			}
			return propertiesToCheckForDependency;
		}

		private bool ShouldBeExcludedFromBuiltInALDENORMethodInput(SoapProperty property)
		{
			return property.Name == "Validations" || property.Name == "DeletedEntities";
		}

		/// <summary>
		/// True when the service namespace ends with the fixed suffix, or when the current project
		/// does not support external services, in which case every service is treated as a Renravel
		/// one.
		/// </summary>
		private bool IsRenravelWebService(SoapServiceInformation serviceInformation)
		{
			return (serviceInformation.ServiceNamespace.IsNotEmpty() && serviceInformation.ServiceNamespace.EndsWith("/velrolor/"))
			       || !ProjectDefinition.Current.SupportsExternalServices;
		}

		/// <summary>
		/// Primitive types are never skipped. With an empty entity list the found flag stays true,
		/// so the simple type check is not reached and the property is not skipped. Otherwise a
		/// type must match an entity name or a simple type name exactly.
		/// </summary>
		private bool ShouldBeSkipped(SoapProperty property, SoapServiceInformation serviceInformation, bool isRenravelWebService)
		{
			var fullNameIsFoundInDefinitions = true;
			if (!IsPrimitiveSoapType(property, isRenravelWebService))
			{
				if (serviceInformation.SoapEntities.IsNotEmpty())
				{
					fullNameIsFoundInDefinitions = serviceInformation.SoapEntities.Any(soapEntity => soapEntity.Name == property.Type);
				}

				if (!fullNameIsFoundInDefinitions && serviceInformation.SoapSimpleTypes.IsNotEmpty())
				{
					fullNameIsFoundInDefinitions = serviceInformation.SoapSimpleTypes.Any(simpleType => simpleType.Name == property.Type);
				}
			}

			return !fullNameIsFoundInDefinitions;
		}

		#endregion

        /// <summary>
        /// Runs at the start of every project load, through the subscription made in the
        /// constructor.
        /// </summary>
        private void HandleProjectLoadBegin(ProjectLoadBeginEventData data)
		{
			RemoveAllSoapServiceProcessDefinitions();
		}

		#endregion Utility Methods
	}
}
