using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Exception;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.Common
{
    /// <summary>
    ///     Abstract model definition service base class.
    /// </summary>
    /// <typeparam name="TModelDefinition">Type of model definition.</typeparam>
    public abstract class ModelDefinitionServiceBase<TModelDefinition> : IModelDefinitionServiceBase<TModelDefinition>
        where TModelDefinition : class, IModelDefinition
    {
        /// <summary>
        ///     Last update timestamps keyed by library
        /// </summary>
        private readonly Dictionary<Identifier, long> _lastUpdateTimestamps;

        /// <summary>
        ///     Cache of models by ID.
        /// </summary>
        private readonly ModelDefinitionLookup _modelDefinitions;

        private readonly ModelLastUpdateCache _modelLastUpdateCache;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ModelDefinitionServiceBase{TModelDefinition}" /> class.
        /// </summary>
        protected ModelDefinitionServiceBase()
        {
            _modelLastUpdateCache = new ModelLastUpdateCache();
            _modelDefinitions = new ModelDefinitionLookup();
            // Every Add, Remove and Clear on the lookup goes through this handler. The type
            // registry and the timestamps are kept in step with the cache only as long as the
            // cache is changed through the lookup.
            _modelDefinitions.CollectionChanged += ModelDefinitionCache_ModelDefinitionsChanged;

            _lastUpdateTimestamps = new Dictionary<Identifier, long>();
        }

        /// <summary>
        ///     Gets last update timestamp.
        /// </summary>
        /// <value>The last update timestamp.</value>
        public long LastUpdateTimestamp
        {
            get
            {
                // Max throws on an empty sequence, so 0 is returned when no library has a stamp
                // yet.
                if (_lastUpdateTimestamps.Count > 0)
                {
                    return _lastUpdateTimestamps.Values.Max();
                }

                return 0;
            }
        }

        /// <summary>
        ///     Gets the models.
        /// </summary>
        /// <value>The models.</value>
        public IEnumerable<IModelDefinition> Models
        {
            get { return _modelDefinitions.Values; }
        }

        /// <summary>
        ///     Gets the model models.
        /// </summary>
        /// <value>The model models.</value>
        protected ModelDefinitionLookup ModelDefinitions
        {
            get { return _modelDefinitions; }
        }

        /// <summary>
        ///     Gets the type of the model.
        /// </summary>
        /// <value>The type of the model.</value>
        public abstract ModelType ModelType { get; }

        /// <summary>
        ///     Loads the model definitions.
        /// </summary>
        /// <param name="modelDefinitionDcos">The model definition data carriers.</param>
        /// <param name="operatingContext">The operating context.</param>
        public abstract void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos,
            IOperatingContext operatingContext);

        /// <summary>
        ///     Persists the supplied model definition.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        public abstract void Persist(TModelDefinition modelDefinition);

        /// <summary>
        ///     Gets a list of all models matching the supplied partial text search.
        /// </summary>
        /// <param name="partialTextSearch">The partial text search.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>A list of all models matching the supplied partial text search.</returns>
        public IEnumerable<TModelDefinition> FindByPartialText(string partialTextSearch,
            IOperatingContext operatingContext)
        {
            try
            {
                // A search containing a dot is matched against the qualified name. Any other
                // search goes to FindPartialNameMatches, which subclasses may override.
                if (partialTextSearch.Contains("."))
                {
                    return TextSearchUtil.FindPartialMatches(RetrieveDefinitions(operatingContext),
                        modelDefinition => modelDefinition.QualifiedName, partialTextSearch);
                }

                return FindPartialNameMatches(partialTextSearch, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding models with name matching: '{0}'", partialTextSearch);
                throw;
            }
        }

        /// <summary>
        ///     Finds and returns the component with the supplied identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The found component.</returns>
        IModelDefinition IModelDefinitionService.FindById(Identifier identifier)
        {
            try
            {
                return FindById(identifier);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding model by identifier [{0}]", identifier);
                throw;
            }
        }

        /// <summary>
        ///     Finds the model with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The model with the specified name.</returns>
        public TModelDefinition FindByName(string name)
        {
            try
            {
                Guard.EmptyArgument(name, "name");

                // The first match in dictionary order is returned. That order is not defined, so
                // with duplicate names across libraries the result can be any one of them.
                return ModelDefinitions.Values.FirstOrDefault(modelDefinition => modelDefinition.Name.Equals(name));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding model with name [{0}]", name);
                throw;
            }
        }

        /// <summary>
        ///     Determines whether the supplied model-definition is a duplicate name.
        /// </summary>
        /// <param name="modelDefinition">The model.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="additionalModelTypes">Additional model types to check for duplicate names.</param>
        /// <returns>A value indicating whether the supplied model-definition's name is a duplicate.</returns>
        public bool IsDuplicateName(IModelDefinition modelDefinition, IOperatingContext operatingContext,
            params ModelType[] additionalModelTypes)
        {
            try
            {
                // The model's id is passed so the model is not reported as a duplicate of itself.
                return IsDuplicateName(modelDefinition.DisplayName, modelDefinition.Id,
                    modelDefinition.LibraryDefinition, operatingContext, additionalModelTypes);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether [{0}] has a duplicate name", modelDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Check for duplicate names with the supplied values.
        /// </summary>
        /// <param name="modelName">Name of the model.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="additionalModelTypes">Additional model types to check for duplicate names.</param>
        /// <returns>
        ///     TRUE if there is a duplicate name; otherwise, FALSE.
        /// </returns>
        public bool IsDuplicateName(string modelName, ILibraryDefinition libraryDefinition,
            IOperatingContext operatingContext, params ModelType[] additionalModelTypes)
        {
            try
            {
                // Passing a null id means a new, unsaved name is being checked, so any existing
                // model with that name counts as a duplicate.
                return IsDuplicateName(modelName, null, libraryDefinition, operatingContext, additionalModelTypes);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether {0} is a duplicate name", modelName);
                throw;
            }
        }

        /// <summary>
        ///     Finds and returns the components with the supplied name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The found components.</returns>
        IEnumerable<IModelDefinition> IModelDefinitionService.FindAllByName(string name)
        {
            try
            {
                return FindAllByName(name);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding models with name [{0}]", name);
                throw;
            }
        }

        /// <summary>
        ///     Finds and returns the components with the supplied name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The found components.</returns>
        public IEnumerable<TModelDefinition> FindAllByName(string name)
        {
            try
            {
                Guard.EmptyArgument(name, "name");

                // The query is lazy, so a model added or removed later changes what the
                // enumeration yields. The name guard above still runs eagerly.
                return ModelDefinitions.Values.Where(modelDefinition => modelDefinition.Name.Equals(name));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding model with name [{0}]", name);
                throw;
            }
        }

        /// <summary>
        ///     Finds the specified model by identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The found model.</returns>
        public TModelDefinition FindById(Identifier identifier)
        {
            try
            {
                Guard.NullArgument(identifier, "identifier");

                TModelDefinition modelDefinition;
                // A missing id returns null rather than throwing. Only a null identifier is
                // rejected.
                if (ModelDefinitions.TryGetValue(identifier, out modelDefinition))
                {
                    return modelDefinition;
                }

                return null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding model with ID [{0}]", identifier);
                throw;
            }
        }

        /// <summary>
        ///     Marks all models as immutable.
        /// </summary>
        public void MarkAllImmutable()
        {
            try
            {
                // Every cached model is cast to IImmutableObject. A model that does not implement
                // it throws and stops the loop partway.
                foreach (var kvp in ModelDefinitions)
                {
                    ((IImmutableObject) kvp.Value).IsImmutable = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "marking all models as immutable");
                throw;
            }
        }

        /// <summary>
        ///     Removes all definitions of the supplied type.
        /// </summary>
        public virtual void RemoveAllDefinitions()
        {
            try
            {
                // Clearing raises Reset, which unregisters the model types but keeps every
                // timestamp.
                ModelDefinitions.Clear();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all model definitions");
                throw;
            }
        }

        /// <summary>
        ///     Removes (from model cache) the supplied model definition.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        public void RemoveDefinition(IModelDefinition modelDefinition)
        {
            try
            {
                // Removing an id that is not cached does nothing and raises no event.
                ModelDefinitions.Remove(modelDefinition.Id);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Retrieves the models.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The models.</returns>
        IEnumerable<IModelDefinition> IModelDefinitionService.RetrieveDefinitions(
            IOperatingContext operatingContext)
        {
            try
            {
                return RetrieveDefinitions(operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving model definitions");
                throw;
            }
        }

        /// <summary>
        ///     Saves the model.
        /// </summary>
        /// <param name="modelDefinition">The model.</param>
        /// <param name="operatingContext">The operating context.</param>
        public void Save(IModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // A model that is not a TModelDefinition throws InvalidCastException here, which
                // is logged and rethrown.
                Save((TModelDefinition) modelDefinition, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "saving model [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Saves all models.
        /// </summary>
        /// <param name="modelsToSave">The models to save.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="postSaveAction">The post save action.</param>
        public void SaveAll(IEnumerable<IModelDefinition> modelsToSave, IOperatingContext operatingContext,
            Action<IModelDefinition> postSaveAction = null)
        {
            try
            {
                // Cast is lazy, so a model of the wrong type fails only when it is reached, after
                // the earlier ones have already been saved.
                SaveAll(modelsToSave.Cast<TModelDefinition>(), operatingContext, (Action<TModelDefinition>)postSaveAction);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "saving all models of type [{0}]", typeof (TModelDefinition).Name);
                throw;
            }
        }

        /// <summary>
        ///     Saves all models.
        /// </summary>
        /// <param name="modelsToSave">The models to save.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="postSaveAction">The post save action.</param>
        public virtual void SaveAll(IEnumerable<TModelDefinition> modelsToSave, IOperatingContext operatingContext,
            Action<TModelDefinition> postSaveAction = null)
        {
            try
            {
                // Each model is saved and then its callback runs, one at a time. An exception
                // stops the loop, and models saved before it stay saved.
                foreach (var modelToSave in modelsToSave)
                {
                    Save(modelToSave, operatingContext);

                    if (postSaveAction != null)
                    {
                        postSaveAction(modelToSave);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "saving all models of type [{0}]", typeof (TModelDefinition).Name);
                throw;
            }
        }

        /// <summary>
        ///     Deletes all models.
        /// </summary>
        /// <param name="modelsToDelete">The models to delete.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="postDeleteAction">The post delete action.</param>
        public void DeleteAll(IEnumerable<IModelDefinition> modelsToDelete, IProjectDefinition projectDefinition,
            IOperatingContext operatingContext, Action<IModelDefinition> postDeleteAction = null)
        {
            try
            {
                DeleteAll(modelsToDelete.Cast<TModelDefinition>(), projectDefinition, operatingContext,
                    (Action<TModelDefinition>)postDeleteAction);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deleting all models of type [{0}]", typeof (TModelDefinition).Name);
                throw;
            }
        }

        /// <summary>
        ///     Deletes all models.
        /// </summary>
        /// <param name="modelsToDelete">The models to delete.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="postDeleteAction">The post delete action.</param>
        public virtual void DeleteAll(IEnumerable<TModelDefinition> modelsToDelete, IProjectDefinition projectDefinition,
            IOperatingContext operatingContext, Action<TModelDefinition> postDeleteAction = null)
        {
            try
            {
                foreach (var modelToDelete in modelsToDelete)
                {
                    // The model's project location is deleted before it is removed from the cache.
                    // If that step throws, the model stays cached and the remaining models are not
                    // processed.
                    ProjectLocationService.Current.Delete(projectDefinition, modelToDelete);
                    Delete(modelToDelete, operatingContext);

                    if (postDeleteAction != null)
                    {
                        postDeleteAction(modelToDelete);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "delete all models of type [{0}]", typeof (TModelDefinition).Name);
                throw;
            }
        }

        /// <summary>
        ///     Saves the supplied model definition.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        public virtual void Save(TModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");
                Guard.State(modelDefinition.IsImmutable, "model definition is immutable.");

                // The existing cached instance is looked up first. Callers holding that instance
                // keep seeing the updated state, because an existing model is updated in place
                // rather than replaced.
                var currentModelDef = FindById(modelDefinition.Id);
                var isNewModel = true;

                // The hook runs before any change is applied. The original is null for a new
                // model, and for an existing one it still holds the old values.
                LogChange(currentModelDef, modelDefinition, operatingContext);

                if (currentModelDef == null)
                {
                    currentModelDef = modelDefinition;
                }
                else
                {
                    isNewModel = false;
                    // An existing model is copied into the cached instance. The instance passed in
                    // is not added to the cache in this case.
                    currentModelDef.UpdateFrom(modelDefinition, operatingContext);
                }

                // The model is persisted before it is cached. If Persist throws, a new model is
                // not added and no change event fires.
                Persist(currentModelDef);

                // definition is saved, now add to cache and update last update timestamp
                if (isNewModel)
                {
                    // Adding raises CollectionChanged. That registers the model's types and stamps
                    // the model and its library as modified.
                    ModelDefinitions.Add(currentModelDef.Id, currentModelDef, operatingContext);

                    // Once cached, a new model is made immutable, so later edits have to go
                    // through Save and UpdateFrom on this instance.
                    if (!currentModelDef.IsImmutable)
                    {
                        // prevent out of context changes
                        currentModelDef.IsImmutable = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "saving model [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Deletes the supplied model.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        public virtual void Delete(IModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                RemoveDefinition(modelDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deleting model [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Retrieves the models.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The models.</returns>
        public IEnumerable<TModelDefinition> RetrieveDefinitions(IOperatingContext operatingContext)
        {
            try
            {
                // The result is lazy and filtered by the context, and it reflects the cache at the
                // time it is enumerated.
                return ((IEnumerable<IModelDefinition>) ModelDefinitions.Values).InContext(operatingContext)
                    .Cast<TModelDefinition>();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving model definitions");
                throw;
            }
        }

        /// <summary>
        ///     Initializes the last update timestamp for the library.
        /// </summary>
        /// <param name="libraryDefinition">The library definition.</param>
        public void InitializeLastUpdateTimestampForLibrary(ILibraryDefinition libraryDefinition)
        {
            try
            {
                //has parent library
                var parentLibId = libraryDefinition.Id;
                if (libraryDefinition.ParentLibrary != null)
                {
                    parentLibId = libraryDefinition.ParentLibrary.Id;
                }

                // The timestamp is stored under the library's own id but read from settings under
                // the parent library's id when there is one. Child libraries therefore share the
                // parent's persisted value.
                if (_lastUpdateTimestamps.ContainsKey(libraryDefinition.Id))
                {
                    _lastUpdateTimestamps[libraryDefinition.Id] = Settings.Current.UserSettings
                        .GetModelLastUpdateTimestamp(ModelType, parentLibId);
                }
                else
                {
                    _lastUpdateTimestamps.Add(libraryDefinition.Id, Settings.Current.UserSettings
                        .GetModelLastUpdateTimestamp(ModelType, parentLibId));
                }

                // This notifies subclasses even when the value read back is the same as before.
                OnTimestampUpdated();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "initializing last update timestamp for library [{0}]",
                    libraryDefinition);
                throw;
            }
        }


        /// <summary>
        ///     Retrieves the last update timestamp for the supplied library.
        /// </summary>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The timestamp.</returns>
        public long RetrieveLastUpdateTimestampForLibrary(ILibraryDefinition libraryDefinition)
        {
            try
            {
                // A library seen for the first time is loaded lazily from user settings, so the
                // lookup below cannot miss.
                if (!_lastUpdateTimestamps.ContainsKey(libraryDefinition.Id))
                {
                    InitializeLastUpdateTimestampForLibrary(libraryDefinition);
                }

                return _lastUpdateTimestamps[libraryDefinition.Id];
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving last update timestamp for library [{0}]",
                    libraryDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Initializes the last update timestamps.
        /// </summary>
        public void InitializeLastUpdateTimestamps()
        {
            try
            {
                // Every known library is initialized, so LastUpdateTimestamp covers libraries that
                // have no cached models.
                foreach (var libraryDefinition in LibraryDefinitionService.Current.RetrieveLibraries())
                {
                    InitializeLastUpdateTimestampForLibrary(libraryDefinition);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "initializing last update timestamps");
                throw;
            }
        }

        /// <summary>
        ///     Retrieves the last update timestamp for model.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        /// <returns>The timestamp.</returns>
        public long RetrieveLastUpdateTimestampForModel(IModelDefinition modelDefinition)
        {
            try
            {
                long timestamp;

                // A model's own stamp, set by OnModelModified, takes precedence. Without one, its
                // library's stamp is used. With no library, the current time is returned, which
                // makes an unknown model always look newer than anything recorded earlier.
                if (!_modelLastUpdateCache.TryGetValue(modelDefinition.Id, out timestamp))
                {
                    if (modelDefinition.LibraryDefinition != null)
                    {
                        timestamp = RetrieveLastUpdateTimestampForLibrary(modelDefinition.LibraryDefinition);
                    }
                    else
                    {
                        // The value is in ticks from local DateTime.Now, the same unit as every
                        // other stamp in this class, so stamps can be compared directly.
                        timestamp = DateTime.Now.Ticks;
                    }
                }

                return timestamp;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving last update timestamp for [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Called when a model is updated.
        /// </summary>
        /// <param name="updatedModel">The updated model.</param>
        public virtual void OnModelModified(IModelDefinition updatedModel)
        {
            try
            {
                // update the last update timestamp for the model
                _modelLastUpdateCache[updatedModel.Id] = DateTime.Now.Ticks;

                // update the last update timestamp for the library
                ResetLastUpdateTimestampForLibrary(updatedModel.LibraryDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "handing update to model [{0}]", updatedModel);
                throw;
            }
        }

        /// <summary>
        ///     Resets the last update timestamp for library.
        /// </summary>
        /// <param name="libraryDefinition">The library definition.</param>
        public void ResetLastUpdateTimestampForLibrary(ILibraryDefinition libraryDefinition)
        {
            try
            {
                // Unwrap is checked rather than the reference itself. A library wrapper that
                // yields null leaves the stamps and settings unchanged.
                if (libraryDefinition.Unwrap() != null)
                {
                    if (!_lastUpdateTimestamps.ContainsKey(libraryDefinition.Id))
                    {
                        _lastUpdateTimestamps.Add(libraryDefinition.Id, DateTime.Now.Ticks);
                    }
                    else
                    {
                        _lastUpdateTimestamps[libraryDefinition.Id] = DateTime.Now.Ticks;
                    }

                    OnTimestampUpdated();

                    //has parent library
                    var parentLibId = libraryDefinition.Id;
                    if (libraryDefinition.ParentLibrary != null)
                    {
                        parentLibId = libraryDefinition.ParentLibrary.Id;
                    }

                    // The in-memory value just set is written to user settings, so the stamp
                    // survives a restart.
                    Settings.Current.UserSettings.SetModelLastUpdateTimestamp(ModelType,
                        _lastUpdateTimestamps[libraryDefinition.Id], parentLibId);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "resetting last update timestamp for library [{0}]",
                    libraryDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Registers all model types in registry.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        public void RegisterAllModelTypes(IOperatingContext operatingContext)
        {
            try
            {
                // Models already in the cache are registered again explicitly, for example after
                // the registry has been reset outside this service.
                TypeDefinitionService.Current.RegisterModelTypes(ModelDefinitions.Values, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "registering all model types");
                throw;
            }
        }

        /// <summary>
        ///     Finds the editable component with the supplied identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns></returns>
        IEditableComponent IEditableComponentService.FindById(Identifier identifier)
        {
            try
            {
                return FindById(identifier);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding component by id [{0}]", identifier);
                throw;
            }
        }

        /// <summary>
        ///     Log change to the serializable model definition.
        /// </summary>
        /// <param name="originalDefinition">The original definition.</param>
        /// <param name="changedDefinition">The changed definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        protected virtual void LogChange(TModelDefinition originalDefinition, TModelDefinition changedDefinition,
            IOperatingContext operatingContext)
        {
        }

        /// <summary>
        ///     Finds the partial name matches.
        /// </summary>
        /// <param name="partialTextSearch">The partial text search.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The partial matches.</returns>
        protected virtual IEnumerable<TModelDefinition> FindPartialNameMatches(string partialTextSearch,
            IOperatingContext operatingContext)
        {
            return TextSearchUtil.FindPartialMatches(RetrieveDefinitions(operatingContext),
                modelDefinition => modelDefinition.Name, partialTextSearch);
        }

        /// <summary>
        ///     Persists the model.
        /// </summary>
        /// <param name="serializedModel">The serialized model.</param>
        /// <param name="fileName">Name of the file.</param>
        protected void Persist(XDocument serializedModel, string fileName)
        {
            try
            {
                Guard.NullArgument(serializedModel, "serializedModel");
                Guard.EmptyArgument(fileName, "fileName");
                Guard.State(FileSystemAccessService.Current.IsReadOnly(fileName),
                    "Cannot save to a read-only file.");

                // The target directory is created first because XDocument.Save does not create
                // missing folders.
                FileSystemAccessService.Current.CreateDirectory(System.IO.Path.GetDirectoryName(fileName));

                // This replaces any existing file at this path.
                serializedModel.Save(fileName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "persisting model to file [{0}]", fileName);
                throw;
            }
        }

        /// <summary>
        ///     Performs the dependency load.
        /// </summary>
        /// <param name="modelDefinitionDcos">The model definition decorators.</param>
        /// <param name="serializer">The serializer.</param>
        /// <param name="serializerAction">The serializer action.</param>
        protected void PerformDependencyLoad(IEnumerable<ModelDefinitionDco> modelDefinitionDcos,
            IDependencyXmlSerializer serializer, Action<ModelDefinitionDco> serializerAction)
        {
            // Models are taken in the given order. A model whose dependencies are not loaded yet
            // is put back at the end of the queue, so the load order follows the dependencies
            // rather than the input order.
            var unprocessedModelsQueue = new Queue<ModelDefinitionDco>(modelDefinitionDcos);
            // For each model that has been put back, this holds the queue length seen the last
            // time that model reported a missing dependency. It is used to tell whether any
            // progress was made.
            var cyclicDependencyCheck = new Dictionary<ModelDefinitionDco, int>();

            while (unprocessedModelsQueue.Count > 0)
            {
                var currentModel = unprocessedModelsQueue.Dequeue();

                // The handler captures the current model. It is attached only while that model is
                // being deserialized, so every missing dependency reported by the serializer is
                // charged to the right model.
                EventHandler<UnprocessedDependencyEventArgs> handler = (sender, eventArgs) =>
                {
                    // Check for cyclical dependency.
                    int value;
                    // On the first deferral the remaining queue length is recorded. For example,
                    // with queue A,B,C, A is dequeued and defers, so 2 is recorded and A goes back
                    // as B,C,A.
                    if (!cyclicDependencyCheck.TryGetValue(currentModel, out value))
                    {
                        cyclicDependencyCheck.Add(currentModel, unprocessedModelsQueue.Count);
                    }
                    else
                    {
                        // If the queue is as long as it was at this model's last deferral, a full
                        // pass has loaded nothing. In the example, if B and C also defer, A comes
                        // round with length 2 again and a cycle or missing dependency is reported.
                        // This exception leaves through serializerAction into the catch below,
                        // where it is logged and not rethrown. The model is then never put back,
                        // so the loop still ends.
                        if (value == unprocessedModelsQueue.Count)
                        {
                            throw new CyclicDependencyException(string.Format(
                                "Error Processing {0}. Cannot find dependency with ID: {1}",
                                eventArgs.Name, eventArgs.Dependency));
                        }

                        // Some model loaded since the last check, because the queue is now
                        // shorter. The new length becomes the baseline for the next pass.
                        cyclicDependencyCheck[currentModel] = unprocessedModelsQueue.Count;
                    }

                    // Add the model back to the queue because we can't process it yet.
                    unprocessedModelsQueue.Enqueue(currentModel);
                };

                // This subscription must be removed in the finally block. Otherwise handlers for
                // earlier models would also fire and put the wrong models back into the queue.
                serializer.UnprocessedDependency += handler;

                try
                {
                    serializerAction(currentModel);
                }
                catch (Exception ex)
                {
                    // A failure to load one model is logged and swallowed so the remaining models
                    // still load. A model that fails this way is not retried.
                    ExceptionLogger.LogException(ex, "loading [{0}]", currentModel);
                }
                finally
                {
                    // Detaching runs even on failure, so that exactly one handler is subscribed at
                    // any time.
                    serializer.UnprocessedDependency -= handler;
                }
            }
        }

        /// <summary>
        ///     Called when [timestamp updated].
        /// </summary>
        protected virtual void OnTimestampUpdated()
        {
        }

        /// <summary>
        ///     Event handler for when the model definitions change
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="changedEventArgs">The changed event args.</param>
        private void ModelDefinitionCache_ModelDefinitionsChanged(object sender,
            CollectionChangedEventArgs changedEventArgs)
        {
            // Add and Replace register types and stamp the models. Remove unregisters and stamps
            // them. Reset, raised by Clear, only unregisters, so clearing never changes any
            // timestamp.
            switch (changedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    TypeDefinitionService.Current
                        .RegisterModelTypes(changedEventArgs.AffectedModelDefinitions,
                            changedEventArgs.OperatingContext);

                    foreach (var model in changedEventArgs.AffectedModelDefinitions)
                    {
                        OnModelModified(model);
                    }

                    break;
                // Remove raises its event before the entry is deleted, so the model is still in
                // the cache while it is unregistered and stamped.
                case NotifyCollectionChangedAction.Remove:
                    TypeDefinitionService.Current.UnRegisterModelTypes(changedEventArgs.AffectedModelDefinitions);

                    foreach (var model in changedEventArgs.AffectedModelDefinitions)
                    {
                        OnModelModified(model);
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    TypeDefinitionService.Current
                        .RegisterModelTypes(changedEventArgs.AffectedModelDefinitions,
                            changedEventArgs.OperatingContext);

                    foreach (var model in changedEventArgs.AffectedModelDefinitions)
                    {
                        OnModelModified(model);
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    TypeDefinitionService.Current.UnRegisterModelTypes(changedEventArgs.AffectedModelDefinitions);
                    break;
                default:
                    // Any other action is rejected. Move is never raised by the lookup, so this is
                    // reached only if another action is added.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        ///     Determine whether the supplied model-definition is duplicated by any existing models.
        /// </summary>
        /// <param name="modelName">Name of the model.</param>
        /// <param name="id">The unique identifier.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="additionalModelTypes">Additional model types to check for duplicate names.</param>
        /// <returns>A value indicating whether the supplied model name is a duplicate.</returns>
        private bool IsDuplicateName(string modelName, Identifier id, ILibraryDefinition libraryDefinition,
            IOperatingContext operatingContext, params ModelType[] additionalModelTypes)
        {
            // The models are copied into a list so that models of the other types can be appended
            // to them. Only models the context can include take part in the check.
            var modelsInContext = new List<IModelDefinition>(ModelDefinitions.Values.Where(operatingContext.CanInclude)
                .Cast<IModelDefinition>());

            // Find duplicate name in any additional model types
            if (additionalModelTypes.Any())
            {
                modelsInContext.AddRange(
                    ModelDefinitionServicesUtil.RetrieveDefinitionsForModelTypes(operatingContext, additionalModelTypes));
            }

            return
                modelsInContext.Any(
                    model => HasDuplicateName(model, modelName, id, libraryDefinition));
        }

        private bool HasDuplicateName(IModelDefinition model, string modelName, Identifier id,
            ILibraryDefinition libraryDefinition)
        {
            // Names are compared by DisplayName with ordinal, case-sensitive equality. FindByName
            // compares Name instead.
            if (model.DisplayName == modelName)
            {
                // A null id, which comes from the name-only overload, treats every same-named
                // model as a clash. Otherwise the model being checked does not clash with itself.
                if (id == null || !model.Id.Equals(id))
                {
                    // In a shared project a name must be unique across all libraries. In other
                    // projects it only has to be unique within its library.
                    if (ProjectDefinition.Current.ProjectType == ProjectType.Shared)
                    {
                        return true;
                    }
                    // This dereferences the other model's library. A model with no library throws
                    // here, and the exception is logged by the public caller.
                    if (model.LibraryDefinition.Equals(libraryDefinition))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        ///     Model definition cache.
        /// </summary>
        protected sealed class ModelDefinitionLookup : IDictionary<Identifier, TModelDefinition>
        {
            private readonly IDictionary<Identifier, TModelDefinition> _base;

            /// <summary>
            ///     Initializes a new instance of the <see cref="ModelDefinitionLookup" /> class.
            /// </summary>
            public ModelDefinitionLookup()
            {
                _base = new Dictionary<Identifier, TModelDefinition>();
            }

            public event EventHandler<CollectionChangedEventArgs> CollectionChanged;

            /// <summary>
            ///     Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
            /// </summary>
            /// <returns> The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.</returns>
            public int Count
            {
                get { return _base.Count; }
            }

            /// <summary>
            ///     Gets an <see cref="T:System.Collections.Generic.ICollection`1" /> containing the keys of the
            ///     <see
            ///         cref="T:System.Collections.Generic.IDictionary`2" />
            ///     .
            /// </summary>
            /// <returns>
            ///     An <see cref="T:System.Collections.Generic.ICollection`1" /> containing the keys of the
            ///     <see
            ///         cref="T:System.Collections.Generic.IDictionary`2" />
            ///     .
            /// </returns>
            public ICollection<Identifier> Keys
            {
                get { return _base.Keys; }
            }

            /// <summary>
            ///     Gets an <see cref="T:System.Collections.Generic.ICollection`1" /> containing the values in the
            ///     <see
            ///         cref="T:System.Collections.Generic.IDictionary`2" />
            ///     .
            /// </summary>
            /// <returns>
            ///     An <see cref="T:System.Collections.Generic.ICollection`1" /> containing the values in the
            ///     <see
            ///         cref="T:System.Collections.Generic.IDictionary`2" />
            ///     .
            /// </returns>
            public ICollection<TModelDefinition> Values
            {
                get { return _base.Values; }
            }

            /// <summary>
            ///     Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
            /// </summary>
            /// <returns>
            ///     true if the
            ///     <see
            ///         cref="T:System.Collections.Generic.ICollection`1" />
            ///     is read-only; otherwise, false.
            /// </returns>
            bool ICollection<KeyValuePair<Identifier, TModelDefinition>>.IsReadOnly
            {
                get { return false; }
            }

            /// <summary>
            ///     Gets or sets element with the specified key.
            /// </summary>
            /// <value></value>
            TModelDefinition IDictionary<Identifier, TModelDefinition>.this[Identifier key]
            {
                get { return _base[key]; }
                // Writing through the indexer is blocked, like the other standard mutators below.
                // Those paths would bypass the change event, so the only ways to change the lookup
                // are Add with a context, Remove(key) and Clear.
                set { throw new NotSupportedException(); }
            }

            /// <summary>
            ///     Removes the first occurrence of a specific object from the
            ///     <see
            ///         cref="T:System.Collections.Generic.ICollection`1" />
            ///     .
            /// </summary>
            /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</param>
            /// <returns>
            ///     true if <paramref name="item" /> was successfully removed from the
            ///     <see
            ///         cref="T:System.Collections.Generic.ICollection`1" />
            ///     ; otherwise, false. This method also returns false if
            ///     <paramref
            ///         name="item" />
            ///     is not found in the original <see cref="T:System.Collections.Generic.ICollection`1"></see>.
            /// </returns>
            bool ICollection<KeyValuePair<Identifier, TModelDefinition>>.Remove(
                KeyValuePair<Identifier, TModelDefinition> item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            ///     Returns an enumerator that iterates through the collection.
            /// </summary>
            /// <returns>
            ///     A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
            /// </returns>
            public IEnumerator<KeyValuePair<Identifier, TModelDefinition>> GetEnumerator()
            {
                return _base.GetEnumerator();
            }

            /// <summary>
            ///     Returns an enumerator that iterates through a collection.
            /// </summary>
            /// <returns>
            ///     An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
            /// </returns>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            ///     Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
            /// </summary>
            /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</param>
            void ICollection<KeyValuePair<Identifier, TModelDefinition>>.Add(
                KeyValuePair<Identifier, TModelDefinition> item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            ///     Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
            /// </summary>
            public void Clear()
            {
                // The values are copied before clearing. The Reset event needs the removed models,
                // and the live Values view would be empty afterwards.
                var modelDefinitions = _base.Values.ToList();

                _base.Clear();

                // Reset carries no operating context. Handlers must not rely on it for this
                // action.
                OnCollectionChanged(new CollectionChangedEventArgs(null, NotifyCollectionChangedAction.Reset,
                    modelDefinitions));
            }

            /// <summary>
            ///     Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
            /// </summary>
            /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</param>
            /// <returns>
            ///     true if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1"></see>;
            ///     otherwise, false.
            /// </returns>
            bool ICollection<KeyValuePair<Identifier, TModelDefinition>>.Contains(
                KeyValuePair<Identifier, TModelDefinition> item)
            {
                return _base.Contains(item);
            }

            /// <summary>
            ///     Copies to.
            /// </summary>
            /// <param name="array">The array.</param>
            /// <param name="arrayIndex">Index of the array.</param>
            void ICollection<KeyValuePair<Identifier, TModelDefinition>>.CopyTo(
                KeyValuePair<Identifier, TModelDefinition>[] array, int arrayIndex)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            ///     Determines whether the <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the
            ///     specified key.
            /// </summary>
            /// <param name="key">The key to locate in the <see cref="T:System.Collections.Generic.IDictionary`2"></see>.</param>
            /// <returns>
            ///     true if the <see cref="T:System.Collections.Generic.IDictionary`2"></see> contains an element with the key;
            ///     otherwise, false.
            /// </returns>
            public bool ContainsKey(Identifier key)
            {
                return _base.ContainsKey(key);
            }

            /// <summary>
            ///     Adds an element with the provided key and value to the
            ///     <see
            ///         cref="T:System.Collections.Generic.IDictionary`2" />
            ///     .
            /// </summary>
            /// <param name="key">The object to use as the key of the element to add.</param>
            /// <param name="value">The object to use as the value of the element to add.</param>
            void IDictionary<Identifier, TModelDefinition>.Add(Identifier key, TModelDefinition value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            ///     Removes the element with the specified key from the
            ///     <see
            ///         cref="T:System.Collections.Generic.IDictionary`2" />
            ///     .
            /// </summary>
            /// <param name="key">The key of the element to remove.</param>
            /// <returns>
            ///     true if the element is successfully removed; otherwise, false. This method also returns false if
            ///     <paramref
            ///         name="key" />
            ///     was not found in the original <see cref="T:System.Collections.Generic.IDictionary`2"></see>.
            /// </returns>
            public bool Remove(Identifier key)
            {
                TModelDefinition modelDefinition;

                // The event is raised only if the key exists. Removing a missing key returns false
                // and raises no event.
                if (TryGetValue(key, out modelDefinition))
                {
                    OnCollectionChanged(new CollectionChangedEventArgs(null, NotifyCollectionChangedAction.Remove,
                        modelDefinition));
                }

                return _base.Remove(key);
            }

            /// <summary>
            ///     Gets the value associated with the specified key.
            /// </summary>
            /// <param name="key">The key whose value to get.</param>
            /// <param name="value">
            ///     When this method returns, the value associated with the specified key, if the key is found;
            ///     otherwise, the default value for the type of the <paramref name="value" /> parameter. This parameter is passed
            ///     uninitialized.
            /// </param>
            /// <returns>
            ///     true if the object that implements
            ///     <see
            ///         cref="T:System.Collections.Generic.IDictionary`2" />
            ///     contains an element with the specified key; otherwise, false.
            /// </returns>
            public bool TryGetValue(Identifier key, out TModelDefinition value)
            {
                return _base.TryGetValue(key, out value);
            }

            /// <summary>
            ///     Adds the specified key.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="value">The value.</param>
            /// <param name="operatingContext">The operating context.</param>
            public void Add(Identifier key, TModelDefinition value, IOperatingContext operatingContext)
            {
                // A duplicate id throws in Dictionary.Add before any event is raised, so a
                // duplicate leaves the cache and the registry unchanged.
                _base.Add(key, value);

                OnCollectionChanged(new CollectionChangedEventArgs(operatingContext, NotifyCollectionChangedAction.Add,
                    value));
            }

            /// <summary>
            ///     Triggers the change event.
            /// </summary>
            /// <param name="eventArgs">The event arguments.</param>
            private void OnCollectionChanged(CollectionChangedEventArgs eventArgs)
            {
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot cause a null invocation.
                var handler = CollectionChanged;

                if (handler != null)
                {
                    handler(this, eventArgs);
                }
            }
        }

        protected class CollectionChangedEventArgs : EventArgs
        {
            public CollectionChangedEventArgs(IOperatingContext operatingContext, NotifyCollectionChangedAction action,
                IEnumerable<IModelDefinition> affectedModelDefinitions)
            {
                OperatingContext = operatingContext;
                Action = action;
                AffectedModelDefinitions = affectedModelDefinitions;
            }

            /// <summary>
            /// This overload lets a single model be passed directly, and it stores the array as the
            /// affected sequence.
            /// </summary>
            public CollectionChangedEventArgs(IOperatingContext operatingContext, NotifyCollectionChangedAction action,
                params IModelDefinition[] affectedModelDefinitions) : this(operatingContext, action,
                (IEnumerable<IModelDefinition>) affectedModelDefinitions)
            {
            }

            public IOperatingContext OperatingContext { get; private set; }
            public NotifyCollectionChangedAction Action { get; private set; }
            public IEnumerable<IModelDefinition> AffectedModelDefinitions { get; private set; }
        }
    }
}
