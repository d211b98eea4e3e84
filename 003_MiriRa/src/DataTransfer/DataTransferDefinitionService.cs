using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Analysis;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using Unity.Lifetime;

namespace MiriRa.DataTransfer
{
	[Singleton]
	public class DataTransferDefinitionService : PropertiesProviderModelDefinitionServiceBase<IDataTransferDefinition>, IDataTransferDefinitionService
	{
		#region Fields

		/// <summary>
		/// Lock object to ensure thread safety regarding counter increments
		/// </summary>
		private readonly object _lock = new object();

		/// <summary>
		/// The serializer
		/// </summary>
		private readonly IDataTransferDefinitionXmlSerializer _xmlSerializer;

		/// <summary>
		/// Helper collection for stroing deserialized data transfers missing in the model.
		/// </summary>
		private readonly ConcurrentDictionary<Identifier, IDataTransferDefinition> _missingDataTransfers;

		/// <summary>
		/// Helper field for preserving the declaraion order of missing models.
		/// </summary>
		private int _counter;

		#endregion

		#region Properties

		/// <summary>
		/// Provides global access to the service.
		/// </summary>
		public static IDataTransferDefinitionService Current =>
			ServiceFactory.Current.GetSingleton<IDataTransferDefinitionService>();

		/// <summary>
		/// Gets the type of the model the service handles.
		/// </summary>
		/// <value>
		/// The type of the model.
		/// </value>
		public override ModelType ModelType => ModelType.DataTransfer;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DataTransferDefinitionService" /> class.
		/// </summary>
		/// <param name="dataTransferDefinitionXmlSerializer">The DataTransferDefinition XML serializer.</param>
		public DataTransferDefinitionService(IDataTransferDefinitionXmlSerializer dataTransferDefinitionXmlSerializer)
		{
			_xmlSerializer = dataTransferDefinitionXmlSerializer;
			_missingDataTransfers = new ConcurrentDictionary<Identifier, IDataTransferDefinition>();
			ProjectLoadBeginEvent.SubscribeUsing(OnProjectLoadBegin);
		}

		#endregion

		#region IPropertiesProviderModelDefinitionServiceBase<IDataTransferDefinition> implementations

		/// <summary>
		/// Loads the DataTransferDefinition models from the argument into the service.
		/// </summary>
		/// <param name="modelDefinitionDcos">The <see cref="ModelDefinitionDco" />s to load from.</param>
		/// <param name="operatingContext">The current context in which operation is carried out.</param>
		public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos,
			IOperatingContext operatingContext)
		{
			try
			{
				// The IDs and libraries of the batch being loaded are passed to the deserializer
				// as the load context; references into them are handled differently from
				// references to other models.
				var preexistingModelIds = new HashSet<Identifier>(modelDefinitionDcos.Select(modelDefinitionDco => modelDefinitionDco.Id));
				var excludedLibraries = modelDefinitionDcos.Select(modelDefinitionDco => modelDefinitionDco.Library).ToHashSet();
				ModelLoadContext context = new ModelLoadContext(preexistingModelIds, excludedLibraries);
				// The base method decides the order in which the DCOs are deserialized; each one
				// is added to ModelDefinitions only when deserialization returns a non-null
				// definition.
				PerformDependencyLoad(modelDefinitionDcos, _xmlSerializer,
					modelDefinitionDco =>
					{
						IDataTransferDefinition dataType = _xmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml,
							modelDefinitionDco.Library, context);
						if (dataType != null)
						{
							ModelDefinitions.Add(dataType.Id, dataType, operatingContext);
						}
					});
			}
			catch (Exception exception)
			{
				// The failure is logged and then rethrown, so the caller still sees it and a
				// partial load is not hidden.
				ExceptionLogger.LogException(exception, "loading data transfer definitions");
				throw;
			}
		}

		#endregion

		#region IDataTransferDefinitionService implementations

		/// <summary>
		/// Tries to find an originator within the model XML.
		/// </summary>
		/// <param name="modelDefinitionDco">The model definition dco to retrieve XML from.</param>
		/// <param name="originatorId">The found originator's ID or null if none were found.</param>
		/// <returns>
		/// An originator project member or null if none were found.
		/// </returns>
		public IDataTransferOriginatorDefinition FindOriginator(ModelDefinitionDco modelDefinitionDco,
			out Identifier originatorId)
		{
			try
			{
				IDataTransferOriginatorDefinition originator = null;

				// The out value must be assigned on every path, including when the DCO is null,
				// which returns null with a null ID.
				originatorId = null;

				if (modelDefinitionDco != null)
				{
					originator = _xmlSerializer.RetrieveOriginatorModel(modelDefinitionDco.ModelDefinitionXml, out originatorId);
				}

				return originator;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding owner for model [{0}]", modelDefinitionDco);
				throw;
			}
		}

		/// <summary>
		/// Finds the project members owned by the specified originator.
		/// </summary>
		/// <param name="originator">The dataTransfer's owner.</param>
		/// <param name="excludedDataTransfer">A dataTransfer definition whose descendants should be omitted from the result.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>
		/// The project members.
		/// </returns>
		public IEnumerable<IDataTransferDefinition> FindDefinitionsForOriginator(IDataTransferOriginatorDefinition originator,
			IDataTransferDefinition excludedDataTransfer, IOperatingContext operatingContext)
		{
			try
			{
				var dataTransfers = RetrieveDefinitions(operatingContext)
					.Where(dataTransfer => dataTransfer.Originator != null && Equals(dataTransfer.Originator, originator))
					.ToList();
				// The exclusion applies only when the excluded definition belongs to this
				// originator. Its descendants are removed through the inclusive search, and the
				// definition itself is removed afterwards.
				if (excludedDataTransfer != null && dataTransfers.Any(dataTransfer => Equals(dataTransfer, excludedDataTransfer)))
				{
					// ToList materializes the descendants before the removals begin.
					foreach (var descendant in FindDescendants(excludedDataTransfer, operatingContext, true).ToList())
					{
						dataTransfers.Remove(descendant);
					}

					dataTransfers.Remove(excludedDataTransfer);
				}

				return dataTransfers;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding data transfers for the originator [{0}]", originator);
				throw;
			}
		}

		/// <summary>
		/// Retrieves the models in inheritance order.
		/// </summary>
		/// <param name="dataTransferDefinitions">The data transfer definitions.</param>
		/// <returns>A sorted collection for both the base models and children</returns>
		public IList<IDataTransferDefinition> RetrieveModelsInInheritanceOrder(
			IEnumerable<IDataTransferDefinition> dataTransferDefinitions)
		{
			try
			{
				var sortedModels = new List<IDataTransferDefinition>();
				var sortableModels = new Queue<IDataTransferDefinition>(dataTransferDefinitions);
				// Repeatedly takes the head of the queue and emits it only when none of its
				// ancestors is still waiting, so every base comes out before its children.
				// Ancestors outside the input are ignored. A BasedOn cycle among queued models
				// means no model can ever be emitted, so this loop never ends.
				while (sortableModels.Count > 0)
				{
					bool canProcess = true;
					var modelDefinition = sortableModels.Dequeue();
					List<IDataTransferDefinition> ancestors = FindAncestors(modelDefinition).ToList();
					// FindAncestors puts the model itself first; without removing it, the model
					// would find itself among its own ancestors and be re-queued.
					ancestors.Remove(modelDefinition);
					// Each pass scans the whole queue, so the sort is quadratic or worse in the
					// number of models.
					if (sortableModels.Intersect(ancestors).Any())
					{
						canProcess = false;
					}

					if (canProcess)
					{
						sortedModels.Add(modelDefinition);
					}
					else
					{
						sortableModels.Enqueue(modelDefinition);
					}
				}

				return sortedModels;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "retrieving entities in inheritance order");
				throw;
			}
		}

		/// <summary>
		/// Retrieves the data transfer specific types.
		/// </summary>
		/// <returns>All the used types that only data transfer can use.</returns>
		public ObservableCollection<ITypeDefinition> RetrieveDataTransferSpecificTypes(IOperatingContext operatingContext)
		{
			try
			{
				return TypeDefinitionService.Current.RetrieveDeclarableDataTypes(operatingContext)
					.Where(typeDefintion => IsDataTransferTypeDefinition(typeDefintion, operatingContext))
					.ToObservable();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "retrieving data transfer specific types");
				throw;
			}
		}

		/// <summary>
		/// Finds all ancestors of defined data transfer in descending order starting from root.
		/// </summary>
		/// <param name="dataTransfer">The data transfer to find ancestors of.</param>
		/// <returns>All ancestors in descending order.</returns>
		public IEnumerable<IDataTransferDefinition> FindAncestors(IDataTransferDefinition dataTransfer)
		{
			try
			{
				// Throws on a null argument before the chain is walked.
				Guard.NullArgument(dataTransfer);
				var result = new List<IDataTransferDefinition>();
				var currentDefinition = dataTransfer;
				// The result starts with the definition itself and then follows BasedOn toward the
				// root, so it runs from the child to the root. A BasedOn cycle would make this
				// loop endless.
				result.Add(currentDefinition);
				while (currentDefinition.BasedOn != null)
				{
					currentDefinition = currentDefinition.BasedOn;
					result.Add(currentDefinition);
				}

				return result;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding ancestors of dataTransfer [{0}]",
					dataTransfer);
				throw;
			}
		}

		/// <summary>
		/// Evaluates the data transfer property dependencies.
		/// </summary>
		/// <param name="libraryDefinitions">The library definitions.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>
		/// A result that groups by those data transfers that depend on the key data transfer.
		/// </returns>
		public DataTransferDependencyAnalysisResult EvaluateDataTransferPropertyDependencies(
			IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext)
		{
			try
			{
				var dataTransfers = libraryDefinitions.SelectMany(libraryDefinition => libraryDefinition.DataTransferDefinitions).ToList();

				return new DataTransferDependencyAnalysisResult(
					EvaluateDataTransferPropertyDependencies(dataTransfers));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "evaluating data transfer dependencies");
				throw;
			}
		}

		/// <summary>
		/// Finds all descendants of defined data transfer in descending order starting from root.
		/// </summary>
		/// <param name="baseDataTransfer">The base data transfer to descendants of.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>All descendants in descending order.</returns>
		public IEnumerable<IDataTransferDefinition> FindDescendants(IDataTransferDefinition baseDataTransfer,
			IOperatingContext operatingContext)
		{
			try
			{
				return FindDescendants(baseDataTransfer, operatingContext, false);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding descendants of data transfer [{0}]", baseDataTransfer);
				throw;
			}
		}

		/// <summary>
		/// Finds all descendants of defined dataTransfer in descending order starting from root.
		/// </summary>
		/// <param name="baseDataTransfer">The base dataTransfer to descendants of.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <param name="inclusive">Whether the base dataTransfer should also be included in the search result or not.</param>
		/// <returns>All descendants in descending order.</returns>
		public IEnumerable<IDataTransferDefinition> FindDescendants(IDataTransferDefinition baseDataTransfer,
			IOperatingContext operatingContext, bool inclusive)
		{
			try
			{
				// The HashSet drops duplicates, but the result order is not guaranteed.
				var result = new HashSet<IDataTransferDefinition>();
				if (inclusive)
				{
					result.Add(baseDataTransfer);
				}

				foreach (var dataTransfer in FindDirectDescendants(baseDataTransfer, operatingContext))
				{
					result.Add(dataTransfer);
					// The recursion calls the non-inclusive overload, so the base definition is
					// added once at most, at the top level. A BasedOn cycle would recurse without
					// end.
					result.AddRange(FindDescendants(dataTransfer, operatingContext));
				}

				return result;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding descendants of data transfer [{0}] [inclusive: [{1}]]",
					baseDataTransfer, inclusive);
				throw;
			}
		}

		/// <summary>
		/// Finds the direct descendants of defined dataTransfer in descending order starting from root.
		/// </summary>
		/// <param name="baseDataTransfer">The base dataTransfer to search direct descendants of.</param>
		/// <param name="operatingContext">The in which operation is carried out.</param>
		/// <returns>All the direct descendants in undefined order.</returns>
		public IEnumerable<IDataTransferDefinition> FindDirectDescendants(IDataTransferDefinition baseDataTransfer,
			IOperatingContext operatingContext)
		{
			try
			{
				return FindDirectDescendants(baseDataTransfer, operatingContext, false);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding direct descendants of data transfer [{0}]", baseDataTransfer);
				throw;
			}
		}

		/// <summary>
		/// Finds the direct descendants of defined dataTransfer in descending order starting from root.
		/// </summary>
		/// <param name="baseDataTransfer">The base dataTransfer to search direct descendants of.</param>
		/// <param name="operatingContext">The in which operation is carried out.</param>
		/// <param name="inclusive">Whether the base dataTransfer should also be included in the search result or not.</param>
		/// <returns>All the direct descendants in undefined order.</returns>
		public IEnumerable<IDataTransferDefinition> FindDirectDescendants(IDataTransferDefinition baseDataTransfer,
			IOperatingContext operatingContext, bool inclusive)
		{
			try
			{
				// The query is lazy and is evaluated on every enumeration, so an exception during
				// enumeration escapes this try block.
				return RetrieveDefinitions(operatingContext)
					.Where(definition => inclusive && Equals(definition, baseDataTransfer)
					                     || definition.BasedOn != null && Equals(definition.BasedOn, baseDataTransfer));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding direct descendants of data transfer [{0}] [inclusive: [{1}]]",
					baseDataTransfer, inclusive);
				throw;
			}
		}

		/// <summary>
		/// Creates a missing data transfer based to be used in the graph.
		/// </summary>
		/// <param name="missingModelId">The missing model's Identifur</param>
		/// <param name="libraryDco">The library the missing data transfer belongs to</param>
		/// <param name="baseModelDefinition">The model the missing data transfer may be based on</param>
		/// <returns>The swapped data transfer for the provided ID</returns>
		public IDataTransferDefinition CreateMissingDataTransfer(Identifier missingModelId, LibraryDco libraryDco,
			IModelDefinition baseModelDefinition)
		{
			try
			{
				// GetOrAdd gives one placeholder per missing ID until the cache is cleared. Under
				// concurrency the factory may run more than once for the same ID, which would
				// register an extra definition and use up an extra index.
				IDataTransferDefinition missingDataTransfer = _missingDataTransfers.GetOrAdd(missingModelId,
					currentModelId =>
					{
						MissingDataTransferDefinition missingDefinition = new MissingDataTransferDefinition(currentModelId,
							libraryDco, GenerateUniqueIndex());
						// The placeholder is registered in the current project's context rather
						// than a context passed in by the caller.
						ModelDefinitions.Add(missingDefinition.Id, missingDefinition, ProjectDefinition.Current.Context);
						if (!missingDefinition.IsImmutable)
						{
							missingDefinition.IsImmutable = true;
						}

						return missingDefinition;
					});
				var baseDataTransferDefinition = baseModelDefinition as IDataTransferDefinition;
				// The check is on the argument, not on the cast result. A base that is not a data
				// transfer therefore sets BasedOn to null, and a null base leaves any earlier
				// BasedOn unchanged.
				if (baseModelDefinition != null)
				{
					missingDataTransfer.BasedOn = baseDataTransferDefinition;
				}

				return missingDataTransfer;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating missing model for ID [{0}]", missingModelId);
				throw;
			}
		}

		#endregion

		#region Overrides of ModelDefinitionServiceBase<IDataTransferDefinition>

		/// <summary>
		/// Removes all model definitions.
		/// </summary>
		public override void RemoveAllDefinitions()
		{
			try
			{
				// The placeholders are removed and the counter is reset before the base clears
				// everything else.
				ClearDataTransferDefinitions();
				base.RemoveAllDefinitions();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing all model definitions");
				throw;
			}
		}

		/// <summary>
		/// Saves the modelDefinition for the given IOperatingContext. Only modifications persisted done in this context will be saved to the modelDefinition.
		/// </summary>
		/// <param name="modelDefinition">The modelDefinition to save.</param>
		/// <param name="operatingContext">The IOperatingContext for which the modifications of the modelDefinition should be persisted.</param>
		public override void Save(IDataTransferDefinition modelDefinition, IOperatingContext operatingContext)
		{
			try
			{
				base.Save(modelDefinition, operatingContext);
				// The event is published only after the base save returns without throwing.
				DataTransferSavedEvent.PublishEvent(new DataTransferSavedEventData(modelDefinition));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "persisting [{0}]", modelDefinition);
				throw;
			}
		}

		/// <summary>
		/// Serializes and persists the specified data transfer.
		/// </summary>
		/// <param name="modelDefinition">The data transfer definition.</param>
		public override void Persist(IDataTransferDefinition modelDefinition)
		{
			try
			{
				Persist(_xmlSerializer.Serialize(modelDefinition), modelDefinition.PersistencePathDetails.GetPersistencePath());
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "persisting [{0}]", modelDefinition);
				throw;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Determines whether the project member type is a data transfer specifc type.
		/// </summary>
		/// <param name="typeDefinition">The project member type.</param>
		/// <param name="operatingContext">The in which operation is carried out.</param>
		/// <returns><c>true</c> if it is a data transfer specifc type, otherwise <c>false</c>.</returns>
		private bool IsDataTransferTypeDefinition(ITypeDefinition typeDefinition, IOperatingContext operatingContext)
		{
			// Accepted types are the listed built-ins, data transfer types, and the yes/no type
			// resolved for the current project.
			return IsAcceptedBuiltInType(typeDefinition)
			       || typeDefinition.IsDataTransfer()
			       || typeDefinition.Equals(DetermineYesOrNoTypeDefinition(operatingContext));
		}

		/// <summary>
		/// Determines whether the specified type definition is accepted built-in type.
		/// </summary>
		/// <param name="typeDefinition">The type definition.</param>
		private bool IsAcceptedBuiltInType(ITypeDefinition typeDefinition)
		{
			return typeDefinition.IsBuiltIn() && IsBuiltInType(typeDefinition);
		}

		/// <summary>
		/// Determines whether the specified type definition is a build-in type.
		/// </summary>
		/// <param name="typeDefinition">The type definition.</param>
		/// <returns>
		/// <c>True</c> if it is build-in type; otherwise <c>false</c>.
		/// </returns>
		private bool IsBuiltInType(ITypeDefinition typeDefinition)
		{
			return typeDefinition is IntegerTypeDefinition || typeDefinition is DecimalTypeDefinition ||
			       typeDefinition is DateTypeDefinition || typeDefinition is CurrencyTypeDefinition ||
			       typeDefinition is TextTypeDefinition || typeDefinition is SecuredTextTypeDefinition ||
			       typeDefinition is TimespanTypeDefinition;
		}

		/// <summary>
		/// Determines the yes or no type definition.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The yes or no type definition.</returns>
		private ITypeDefinition DetermineYesOrNoTypeDefinition(IOperatingContext operatingContext)
		{
			ITypeDefinition yesOrNoTypeDefinition =
				TypeDefinitionService.Current.FindById(Settings.Current.YesNoQuestionIdentifier);

			// In implementation projects, the implementation version of the yes/no type is used;
			// otherwise its replacement type for the context is used.
			if (ProjectDefinition.Current.ProjectType == ProjectType.Implementation)
			{
				return ImplementationManagementService.Current.GetImplementationVersionOfDataType(
					ProjectDefinition.Current.ImplementationLibrary, yesOrNoTypeDefinition);
			}

			return yesOrNoTypeDefinition.FindReplacementType(operatingContext);
		}

		/// <summary>
		/// Evaluates the data transfer property dependencies.
		/// </summary>
		/// <param name="dataTransfers">The data transfers.</param>
		/// <param name="includeAncestorsInResult">if set to <c>true</c> [include ancestors in result].</param>
		/// <returns>
		/// A dictionary of data transfer structured by dependents.
		/// </returns>
		private IDictionary<IDataTransferDefinition, HashSet<IDataTransferDefinition>> EvaluateDataTransferPropertyDependencies(
			IEnumerable<IDataTransferDefinition> dataTransfers, bool includeAncestorsInResult = true)
		{
			var result = new ConcurrentDictionary<IDataTransferDefinition, HashSet<IDataTransferDefinition>>();

			// The dependency dictionary is filled in parallel; the closure that follows runs on
			// one thread only.
			dataTransfers.ForEachParallel(
				dataTransfer => TraverseDependents(dataTransfer, result, includeAncestorsInResult));

			bool hasModifications;
			do
			{
				hasModifications = false;
				// Closes the dependency sets transitively by repeated union until one full pass
				// adds nothing. Example: A depends on B and B depends on C; the first pass gives A
				// {B, C}, and the next pass changes nothing, so the loop ends.
				foreach (var tmpDataTransfer in result)
				{
					var dependencies = tmpDataTransfer.Value;
					foreach (var dependency in dependencies.ToList())
					{
						// Comparing counts before and after the union is the only signal that
						// drives another pass; a set that gains nothing leaves the flag unchanged.
						var count = dependencies.Count;
						// A dependency that is not itself among the analysed data transfers, for
						// example a base from a library that was not passed in, adds nothing.
						if (result.TryGetValue(dependency, out var dependencyDependencies))
						{
							dependencies.UnionWith(dependencyDependencies);
						}
						var newCount = dependencies.Count;
						if (count != newCount)
						{
							hasModifications = true;
						}
					}
				}
			} while (hasModifications);

			return result;
		}

		/// <summary>
		/// Collects the data transfers the current data transfer directly depends on.
		/// </summary>
		/// <param name="dataTransfer">The current data transfer.</param>
		/// <param name="dataTransferDependencyDictionary">The object dependency dictionary.</param>
		/// <returns>The all the data transfers current data transfer depends on</returns>
		private HashSet<IDataTransferDefinition> TraverseDependents(IDataTransferDefinition dataTransfer,
			ConcurrentDictionary<IDataTransferDefinition, HashSet<IDataTransferDefinition>> dataTransferDependencyDictionary,
			bool includeAncestorsInResult)
		{
			if (!dataTransferDependencyDictionary.TryGetValue(dataTransfer, out var dependencies))
			{
				dependencies = new HashSet<IDataTransferDefinition>();
				dataTransferDependencyDictionary.TryAdd(dataTransfer, dependencies);
				if (dataTransfer.BasedOn != null)
				{
					dependencies.Add(dataTransfer.BasedOn);
				}

				if (includeAncestorsInResult)
				{
					// Despite the parameter name, when it is false this step is skipped and only
					// the direct base is recorded.
					AddDataTransferPropertyTypesToDependencies(dataTransfer, dependencies);
				}
			}

			return dependencies;
		}

		/// <summary>
		/// Adds the data transfer property types to dependencies.
		/// </summary>
		/// <param name="dataTransfer">The data transfer.</param>
		/// <param name="dependencies">The dependencies.</param>
		private void AddDataTransferPropertyTypesToDependencies(IDataTransferDefinition dataTransfer,
			HashSet<IDataTransferDefinition> dependencies)
		{
			foreach (var dataTransferProperty in dataTransfer.Properties.DataTransferProperties)
			{
				// Only property types that are data transfers and unwrap to a complex type count;
				// the cast assumes their model definition is a data transfer.
				if (dataTransferProperty.DataType.InnerTypeDefinition.IsDataTransfer() &&
				    dataTransferProperty.DataType.InnerTypeDefinition.Unwrap() is IComplexTypeDefinition dataType)
				{
					dependencies.Add((IDataTransferDefinition)dataType.ModelDefinition);
				}
			}
		}

		/// <summary>
		/// Generates the unique index.
		/// </summary>
		/// <returns>A unique integer.</returns>
		private int GenerateUniqueIndex()
		{
			int index;
			lock (_lock)
			{
				// The lock keeps increments from concurrent placeholder creation from being lost.
				index = _counter++;
			}

			return index;
		}

		/// <summary>
		/// Clears the data transfer definitions.
		/// </summary>
		private void ClearDataTransferDefinitions()
		{
			// Each cached placeholder is removed from the service before the cache is emptied, so
			// none stays registered after the clear.
			foreach (var dataTransfer in _missingDataTransfers.Values)
			{
				RemoveDefinition(dataTransfer);
			}

			_missingDataTransfers.Clear();
			ResetIndex();
		}

		/// <summary>
		/// Resets the missing index counter.
		/// </summary>
		private void ResetIndex()
		{
			lock (_lock)
			{
				_counter = 0;
			}
		}

		/// <summary>
		/// Clears the data transfer definitions when a project starts loading.
		/// </summary>
		/// <param name="eventData">The event data.</param>
		private void OnProjectLoadBegin(ProjectLoadBeginEventData eventData)
		{
			// Placeholders from the previous project are dropped before the new project's
			// definitions load.
			ClearDataTransferDefinitions();
		}

		#endregion
	}
}
