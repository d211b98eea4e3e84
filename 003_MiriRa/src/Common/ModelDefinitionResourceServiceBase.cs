namespace MiriRa.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface;
    using MiriRa.BoundedContext;
    using MiriRa.Project;

    /// <summary>
    /// Model definitions management component. This service manages (CRUD) access to model resources.
    /// This class offers a generic type constraint to be polymorphically operable.
    /// </summary>
    /// <remarks>
    ///  <para>Model definition resources are identified in a model by their identifiers.</para>
    /// </remarks>
    public abstract class ModelDefinitionResourceServiceBase<TModelDefinitionResource> : IModelDefinitionResourceServiceBase<TModelDefinitionResource> where TModelDefinitionResource : class, IModelDefinitionResource
    {
        #region Fields

        /// <summary>
        /// This is a static field of a generic class, so each closed type TModelDefinitionResource
        /// has its own event, and version-control queries are serialized per resource type, not
        /// across all services. It starts signaled, so the first caller passes straight through. An
        /// AutoResetEvent has no owning thread, so any thread can release it, but the same thread
        /// cannot enter twice without blocking itself.
        /// </summary>
        private static readonly AutoResetEvent s_VersionControlOperationAccess = new AutoResetEvent(true);
        /// <summary>
        /// This is the single in-memory store for every definition this service knows. Changes go
        /// through the lookup's own Add, Remove and Clear so that CollectionChanged is raised.
        /// </summary>
        private readonly ModelDefinitionResourceLookup m_ModelDefinitionResources;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the type of model files handled by this service.
        /// </summary>
        public abstract ModelResourceType ModelResourceType { get; }

        /// <summary>
        /// Gets all available model definition resources.
        /// </summary>
        public IEnumerable<IModelDefinitionResource> ModelResources
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // This returns the dictionary's live value collection, not a snapshot. Adding or
                // removing a definition while a caller is still enumerating it throws
                // InvalidOperationException.
                return m_ModelDefinitionResources.Values;
            }
        }

        /// <summary>
        /// Gets the model resource lookup.
        /// </summary>
        protected ModelDefinitionResourceLookup ModelDefinitionResources
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_ModelDefinitionResources;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        ///  Initializes a new instance of the <see cref="ModelDefinitionResourceServiceBase{TModelDefinitionResource}"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ModelDefinitionResourceServiceBase()
        {
            m_ModelDefinitionResources = new ModelDefinitionResourceLookup();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the specified <paramref name="modelDefinitionResources"/> within the given <paramref name="operatingContext"/>.
        /// </summary>
        /// <param name="modelDefinitionResources">Model definition resources to add.</param>
        /// <param name="operatingContext">Context in which the operation is executed.</param>
        public abstract void AddModelDefinitionResources(IList<TModelDefinitionResource> modelDefinitionResources, IOperatingContext operatingContext);

        /// <summary>
        /// Persists the specified <paramref name="modelDefinitionResource"/>.
        /// </summary>
        /// <param name="modelDefinitionResource">Model definition resource to persist.</param>
        public abstract void Persist(TModelDefinitionResource modelDefinitionResource);

        /// <summary>
        /// Retrieves definitions of type <typeparamref name="TModelDefinitionResource"/> with the specified <paramref name="operatingContext"/>.
        /// The <paramref name="operatingContext"/> filters the results returned with the specified <paramref name="operatingContext"/>.
        /// </summary>
        /// <param name="operatingContext">Context in which the operation is executed.</param>
        /// <returns>Collection of model definition resources.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<TModelDefinitionResource> RetrieveDefinitionResources(IOperatingContext operatingContext)
        {
            // The filtered sequence is lazy. This catch only covers building the query; errors
            // thrown by InContext or Cast while the caller enumerates surface later, outside this
            // block.
            try
            {
                // filter according to given context
                return m_ModelDefinitionResources.Values.InContext(operatingContext).Cast<TModelDefinitionResource>();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving model definitions");
                throw;
            }
        }

        /// <summary>
        /// Persist all model <paramref name="modelsResourceToSave"/> with respect to specified <paramref name="operatingContext"/>.
        /// </summary>
        /// <param name="modelsResourceToSave">Model definition resources to save.</param>
        /// <param name="operatingContext">Operating context in which the model is completed.</param>
        /// <param name="postSaveAction">OPTIONAL action exected after each save operation.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveAll(IEnumerable<IModelDefinitionResource> modelsResourceToSave, IOperatingContext operatingContext, Action<IModelDefinitionResource> postSaveAction = null)
        {
            try
            {
                // Cast is lazy. An element that is not a TModelDefinitionResource throws
                // InvalidCastException only when the loop reaches it, so earlier elements are
                // already saved by then. Casting the callback relies on Action being
                // contravariant, and a null callback stays null.
                SaveAll(modelsResourceToSave.Cast<TModelDefinitionResource>(), operatingContext, (Action<TModelDefinitionResource>)postSaveAction);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving all model resources of type [{0}]", typeof(IModelDefinitionResource).Name);
                throw;
            }
        }

        /// <summary>
        /// Persist all model <paramref name="modelsResourceToSave"/> with respect to specified <paramref name="operatingContext"/>.
        /// </summary>
        /// <param name="modelsResourceToSave">Model definition resources to save.</param>
        /// <param name="operatingContext">Operating context in which the model is completed.</param>
        /// <param name="postSaveAction">OPTIONAL action exected after each save operation.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SaveAll(IEnumerable<TModelDefinitionResource> modelsResourceToSave, IOperatingContext operatingContext, Action<TModelDefinitionResource> postSaveAction = null)
        {
            try
            {
                // Saving stops at the first failure. Definitions saved before it stay persisted
                // and in the lookup, and nothing is rolled back.
                foreach (TModelDefinitionResource modelDefinitionResource in modelsResourceToSave)
                {
                    // Save decides between adding and updating. The callback then runs with the
                    // caller's instance, not with the stored instance an update was merged into.
                    Save(modelDefinitionResource, operatingContext);
                    if (postSaveAction != null)
                    {
                        postSaveAction(modelDefinitionResource);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving all model resources of type [{0}]", typeof(TModelDefinitionResource).Name);
                throw;
            }
        }

        /// <summary>
        /// This removes the definition only from the in-memory lookup; the operating context is not
        /// used here. A definition with no entry is ignored without error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(IModelDefinitionResource modelDefinitionResource, IOperatingContext operatingContext)
        {
            try
            {
                // A removal raises CollectionChanged with a null operating context, whatever
                // context was passed to Delete.
                RemoveDefinitionResource(modelDefinitionResource);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "deleting model resource [{0}]", modelDefinitionResource);
                throw;
            }
        }

        /// <summary>
        /// Removes the specified definition resource.
        /// </summary>
        /// <param name="modelDefinitionResource">Model definition resource to remove.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveDefinitionResource(IModelDefinitionResource modelDefinitionResource)
        {
            try
            {
                // Removal is by identifier, so any stored instance with the same Id is removed,
                // even if it is a different object from the one passed in.
                ModelDefinitionResources.Remove(modelDefinitionResource.Id);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "removing [{0}]", modelDefinitionResource);
                throw;
            }
        }

        /// <summary>
        /// Deletes all <paramref name="modelResourcesToDelete"/> given the <paramref name="projectDefinition"/>.
        /// </summary>
        /// <param name="modelResourcesToDelete">Model definition resources to remove.</param>
        /// <param name="projectDefinition">Project definition in which the resources are deleted from.</param>
        /// <param name="operatingContext">OPTIONAL operating context.</param>
        /// <param name="postDeleteAction">OPTIONAL action exected after each delete operation.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteAll(IEnumerable<TModelDefinitionResource> modelResourcesToDelete, IProjectDefinition projectDefinition, IOperatingContext operatingContext, Action<TModelDefinitionResource> postDeleteAction = null)
        {
            try
            {
                // Each element is fully handled, file deletion then lookup removal then callback,
                // before the next one starts. A failure stops the loop and leaves earlier
                // deletions in place.
                foreach (TModelDefinitionResource modelDefinitionResource in modelResourcesToDelete)
                {
                    // Remove both instances, physical and all service references.
                    ProjectLocationService.Current.Delete(projectDefinition, modelDefinitionResource);
                    // This runs only after the physical delete succeeded. If that delete throws,
                    // the definition stays in the lookup and no Remove event is raised.
                    Delete(modelDefinitionResource, operatingContext);
                    if (postDeleteAction != null)
                    {
                        postDeleteAction(modelDefinitionResource);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "delete all model resources of type [{0}]", typeof(TModelDefinitionResource).Name);
                throw;
            }
        }

        /// <summary>
        /// Deletes all <paramref name="modelResourcesToDelete"/> given the <paramref name="projectDefinition"/>.
        /// </summary>
        /// <param name="modelResourcesToDelete">Model definition resources to remove.</param>
        /// <param name="projectDefinition">Project definition in which the resources are deleted from.</param>
        /// <param name="operatingContext">OPTIONAL operating context.</param>
        /// <param name="postDeleteAction">OPTIONAL action exected after each delete operation.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteAll(IEnumerable<IModelDefinitionResource> modelResourcesToDelete, IProjectDefinition projectDefinition, IOperatingContext operatingContext, Action<IModelDefinitionResource> postDeleteAction = null)
        {
            try
            {
                // The cast of each element and of the callback works the same way as in the
                // non-generic SaveAll: a bad element fails when reached, after earlier ones were
                // deleted.
                DeleteAll(modelResourcesToDelete.Cast<TModelDefinitionResource>(), projectDefinition, operatingContext, (Action<TModelDefinitionResource>)postDeleteAction);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "deleting all model resources of type [{0}]", typeof(TModelDefinitionResource).Name);
                throw;
            }
        }

        /// <summary>
        /// Save <paramref name="modelDefinitionResource"/> given the specified <paramref name="operatingContext"/>.
        /// If a resource with the same ID exists in the list of persisted resources
        /// no additional resource is saved but updated.
        /// </summary>
        /// <param name="modelDefinitionResource">Model definition resource instance to save.</param>
        /// <param name="operatingContext">Context in which the model is persisted.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Save(TModelDefinitionResource modelDefinitionResource, IOperatingContext operatingContext)
        {
            try
            {
                // The lookup is by identifier, so the match is decided by Id alone and not by
                // object identity. A null Id makes FindById throw through its guard.
                TModelDefinitionResource definitionResource = FindById(modelDefinitionResource.Id);
                bool isNewDefinition = true;
                // With no stored match, the caller's own instance becomes the stored one. No copy
                // is made.
                if (definitionResource == null)
                {
                    // add to lookup if not found via identifier
                    definitionResource = modelDefinitionResource;
                }
                else
                {
                    // update existing definition resource
                    isNewDefinition = false;
                    // An existing definition keeps its identity: the stored object is updated in
                    // place. References held elsewhere therefore see the new values, and the
                    // caller's instance is not stored.
                    definitionResource.UpdateFrom(modelDefinitionResource, operatingContext);
                }

                // Persist runs before the lookup is changed. If it throws, a new definition is
                // neither stored nor locked, but an update has already been applied in memory by
                // UpdateFrom.
                Persist(definitionResource);

                // Only a first save adds, raises the Add event and locks the definition. Updates
                // raise no event and leave IsImmutable as it was.
                if (isNewDefinition)
                {
                    // Add throws on a duplicate key. This cannot happen here because FindById
                    // found no entry just before, unless another thread adds the same Id in
                    // between, since nothing here locks.
                    m_ModelDefinitionResources.Add(definitionResource.Id, definitionResource, operatingContext);

                    // if ModelDefinition is persisted we disable any further updates to the properties
                    if (!definitionResource.IsImmutable)
                    {
                        // The lock is applied after Add, so Add event handlers still see the
                        // definition as mutable.
                        definitionResource.IsImmutable = true;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving model definition resource [{0}]", modelDefinitionResource);
                throw;
            }
        }

        /// <summary>
        /// Retrieves definitions of type <typeparamref name="TModelDefinitionResource"/> with the specified <paramref name="operatingContext"/>.
        /// The <paramref name="operatingContext"/> filters the results returned with the specified <paramref name="operatingContext"/>.
        /// </summary>
        /// <param name="operatingContext">Context in which the operation is executed.</param>
        /// <returns>Collection of model definition resources.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerable<IModelDefinitionResource> IModelDefinitionResourceService.RetrieveDefinitionResources(IOperatingContext operatingContext)
        {
            try
            {
                // This forwards to the public method, so the result is just as lazy and is not
                // materialized here.
                return RetrieveDefinitionResources(operatingContext);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving model definition resources");
                throw;
            }
        }

        /// <summary>
        /// Gets the modeling language component with the specified <paramref name="identifier"/>.
        /// </summary>
        /// <param name="identifier">Identifier of model.</param>
        /// <returns>
        /// Component of type <typeparamref name="TModelDefinitionResource"/> wrapped into <see cref="IEditableComponent"/>.
        /// When no matching model is found, <see langword="null"/> is returned.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TModelDefinitionResource FindById(Identifier identifier)
        {
            try
            {
                // A null identifier is rejected here, because Dictionary.TryGetValue would
                // otherwise throw ArgumentNullException.
                Guard.NullArgument(identifier, nameof(identifier));

                TModelDefinitionResource definitionResource;
                if (m_ModelDefinitionResources.TryGetValue(identifier, out definitionResource))
                {
                    return definitionResource;
                }

                // A missing identifier is not an error: it yields null, and Save relies on that
                // null to treat the definition as new.
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding model resource with ID [{0}]", identifier);
                throw;
            }
        }

        /// <summary>
        /// Gets the modeling language component with the specified <paramref name="identifier"/>.
        /// </summary>
        /// <param name="identifier">Identifier of model.</param>
        /// <returns>
        /// Component of type <typeparamref name="TModelDefinitionResource"/> wrapped into <see cref="IEditableComponent"/>.
        /// When no matching model is found, <see langword="null"/> is returned.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        IModelDefinitionResource IModelDefinitionResourceService.FindById(Identifier identifier)
        {
            try
            {
                return FindById(identifier);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding model resource by identifier [{0}]", identifier);
                throw;
            }
        }

        /// <summary>
        /// Gets the modeling language component with the specified <paramref name="identifier"/>.
        /// </summary>
        /// <param name="identifier">Identifier of model.</param>
        /// <returns>
        /// Component of type <typeparamref name="TModelDefinitionResource"/> wrapped into <see cref="IEditableComponent"/>.
        /// When no matching model is found, <see langword="null"/> is returned.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        IEditableComponent IEditableComponentService.FindById(Identifier identifier)
        {
            try
            {
                return FindById(identifier);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding model resource by identifier [{0}]", identifier);
                throw;
            }
        }

        /// <summary>
        ///  Marks all <typeparamref name="TModelDefinitionResource"/> as immutable so that they can persisted
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MarkAllImmutable()
        {
            try
            {
                // This enumerates the live dictionary, so a concurrent add or remove throws. Only
                // the flag is changed, and no event is raised.
                foreach (KeyValuePair<Identifier, TModelDefinitionResource> item in m_ModelDefinitionResources)
                {
                    // Setting the flag is unconditional, so definitions that are already immutable
                    // are simply set again.
                    item.Value.IsImmutable = true;
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "marking all models as immutable");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveAllDefinitions()
        {
            try
            {
                // This clears through the lookup so that subscribers get one Reset event listing
                // every removed definition.
                ModelDefinitionResources.Clear();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "removing all model definitions");
                throw;
            }
        }

        /// <summary>
        /// Enables change tracking on model definition
        /// </summary>
        /// <param name="modelDefinitionResource">model to enable edit tracking for</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void EnableVersionControlTracking(TModelDefinitionResource modelDefinitionResource)
        {
            VersionControlStatusInfo info = GetVersionControlStatus(modelDefinitionResource);
            // A null status means nothing is known, so tracking is skipped. Tracking is enabled
            // only when the ReadOnly flag is set, and any other combination of flags is left
            // alone.
            if (info != null && info.VersionControlStatus.HasFlag(VersionControlStatus.ReadOnly))
            {
                // This always uses the current project, not one passed in, so it must be called
                // only after a current project is set.
                LibraryDefinitionService.Current.EnableVersionControlTracking(modelDefinitionResource, ProjectDefinition.Current);
            }
        }

        /// <summary>
        /// Gets version control status given a version control relevant model
        /// </summary>
        /// <param name="modelDefinitionResource">model to verify if checked out of not</param>
        /// <returns>version control status</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected VersionControlStatusInfo GetVersionControlStatus(TModelDefinitionResource modelDefinitionResource)
        {
            // This blocks with no timeout until no other caller for this resource type is querying
            // status. The finally block below always releases the wait, including when the query
            // throws.
            s_VersionControlOperationAccess.WaitOne();
            try
            {
                // The current project is read after the wait is acquired, so it reflects the
                // project at the moment of the query.
                return ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, modelDefinitionResource);
            }
            finally
            {
                s_VersionControlOperationAccess.Set();
            }
        }

        #endregion

        #region Nested type: ModelDefinitionResourceLookup

        /// <summary>
        /// Represents the model definitions lookup, by exposing a dictionary with additional functionality,
        /// e.g. <see cref="CollectionChanged"/>.
        /// </summary>
        protected sealed class ModelDefinitionResourceLookup : IDictionary<Identifier, TModelDefinitionResource>
        {
            #region Fields

            /// <summary>
            /// This is the only backing store. Members that could change it without raising
            /// CollectionChanged throw NotSupportedException instead.
            /// </summary>
            private readonly IDictionary<Identifier, TModelDefinitionResource> m_Dictionary;

            #endregion

            #region Events

            /// <summary>
            /// Handlers run synchronously on the thread that changed the lookup. An exception in a
            /// handler propagates to the Add, Remove or Clear call that raised the event.
            /// </summary>
            public event EventHandler<CollectionChangedEventArgs> CollectionChanged;

            #endregion

            #region Properties

            public int Count
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return m_Dictionary.Count;
                }
            }

            public ICollection<Identifier> Keys
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return m_Dictionary.Keys;
                }
            }

            public ICollection<TModelDefinitionResource> Values
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return m_Dictionary.Values;
                }
            }

            bool ICollection<KeyValuePair<Identifier, TModelDefinitionResource>>.IsReadOnly
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // This reports false even though several mutating interface members throw.
                    // Callers must use Add with a context, Remove or Clear.
                    return false;
                }
            }

            TModelDefinitionResource IDictionary<Identifier, TModelDefinitionResource>.this[Identifier key]
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // A missing key throws KeyNotFoundException. FindById uses TryGetValue
                    // instead, which returns null for a missing key.
                    return m_Dictionary[key];
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    // Setting through the indexer is refused, because an assignment would bypass
                    // the Add event and the operating context.
                    throw new NotSupportedException();
                }
            }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="ModelDefinitionResourceLookup"/> class.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ModelDefinitionResourceLookup()
            {
                m_Dictionary = new Dictionary<Identifier, TModelDefinitionResource>();
            }

            #endregion

            #region Methods

            /// <summary>
            /// Removes the element with the specified key from the <see cref="T:System.Collections.Generic.IDictionary`2" />.
            /// </summary>
            /// <returns>
            /// true if the element is successfully removed; otherwise, false.  This method also returns false if is not found in the original <see cref="T:System.Collections.Generic.IDictionary`2" />.
            /// </returns>
            /// <param name="item">The item.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            bool ICollection<KeyValuePair<Identifier, TModelDefinitionResource>>.Remove(KeyValuePair<Identifier, TModelDefinitionResource> item)
            {
                // Removal is only allowed by key, so that the Remove event is always raised.
                throw new NotSupportedException();
            }

            /// <summary>
            /// Returns an enumerator that iterates through the collection.
            /// </summary>
            /// <returns>
            /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
            /// </returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public IEnumerator<KeyValuePair<Identifier, TModelDefinitionResource>> GetEnumerator()
            {
                return m_Dictionary.GetEnumerator();
            }

            /// <summary>
            /// Returns an enumerator that iterates through a collection.
            /// </summary>
            /// <returns>
            /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
            /// </returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Adds the specified item.
            /// </summary>
            /// <param name="item">The item.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            void ICollection<KeyValuePair<Identifier, TModelDefinitionResource>>.Add(KeyValuePair<Identifier, TModelDefinitionResource> item)
            {
                // Adding without an operating context is refused; use the three-argument Add so
                // the event carries the context.
                throw new NotSupportedException();
            }

            /// <summary>
            /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Clear()
            {
                // The values are copied before clearing, because the live value collection would
                // be empty once Clear has run. An empty lookup still raises Reset, with an empty
                // list.
                var removedDefinitionResources = m_Dictionary.Values.ToList();
                m_Dictionary.Clear();

                RaiseCollectionChanged(
                                       new CollectionChangedEventArgs(
                                                                      null,
                                                                      NotifyCollectionChangedAction.Reset,
                                                                      removedDefinitionResources));
            }

            /// <summary>
            /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
            /// </summary>
            /// <returns>
            /// true if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false.
            /// </returns>
            /// <param name="item">The item.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            bool ICollection<KeyValuePair<Identifier, TModelDefinitionResource>>.Contains(KeyValuePair<Identifier, TModelDefinitionResource> item)
            {
                // Matching uses the dictionary's key and value comparison, so the same Id paired
                // with a different instance is not contained.
                return m_Dictionary.Contains(item);
            }

            /// <summary>
            /// Copies to the specified array.
            /// </summary>
            /// <param name="array">The array.</param>
            /// <param name="arrayIndex">Index of the array.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            void ICollection<KeyValuePair<Identifier, TModelDefinitionResource>>.CopyTo(KeyValuePair<Identifier, TModelDefinitionResource>[] array, int arrayIndex)
            {
                // Copying out is refused. Enumerate with GetEnumerator or read Values instead.
                throw new NotSupportedException();
            }

            /// <summary>
            /// Determines whether the <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the specified key.
            /// </summary>
            /// <returns>
            /// true if the <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the key; otherwise, false.
            /// </returns>
            /// <param name="key">The key to locate in the <see cref="T:System.Collections.Generic.IDictionary`2" />.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool ContainsKey(Identifier key)
            {
                return m_Dictionary.ContainsKey(key);
            }

            /// <summary>
            /// Adds an element with the provided key and value to the <see cref="T:System.Collections.Generic.IDictionary`2" />.
            /// </summary>
            /// <param name="key">The object to use as the key of the element to add.</param>
            /// <param name="value">The object to use as the value of the element to add.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            void IDictionary<Identifier, TModelDefinitionResource>.Add(Identifier key, TModelDefinitionResource value)
            {
                // The two-argument Add is hidden behind the interface and throws; the public Add
                // also takes an operating context.
                throw new NotSupportedException();
            }

            /// <summary>
            /// Removes the element with the specified key from the <see cref="T:System.Collections.Generic.IDictionary`2" />.
            /// </summary>
            /// <returns>
            /// true if the element is successfully removed; otherwise, false.  This method also returns false if <paramref name="key" /> is not found in the original <see cref="T:System.Collections.Generic.IDictionary`2" />.
            /// </returns>
            /// <param name="key">The key of the element to remove.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Remove(Identifier key)
            {
                TModelDefinitionResource definitionResource;
                // The event is raised before the entry is removed, so handlers still find the
                // definition in the lookup. If a handler throws, the entry is never removed.
                if (TryGetValue(key, out definitionResource))
                {
                    RaiseCollectionChanged(
                                           new CollectionChangedEventArgs(
                                                                          null,
                                                                          NotifyCollectionChangedAction.Remove,
                                                                          definitionResource));
                }

                // This returns false for an unknown key, and no event has been raised in that
                // case.
                return m_Dictionary.Remove(key);
            }

            /// <summary>
            /// Gets the value associated with the specified key.
            /// </summary>
            /// <returns>
            /// true if the object that implements <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the specified key; otherwise, false.
            /// </returns>
            /// <param name="key">The key whose value to get.</param>
            /// <param name="value">When this method returns, the value associated with the specified key, if the key is found; otherwise, the default value for the type of the <paramref name="value" /> parameter. This parameter is passed uninitialized.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool TryGetValue(Identifier key, out TModelDefinitionResource value)
            {
                return m_Dictionary.TryGetValue(key, out value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Add(Identifier key, TModelDefinitionResource value, IOperatingContext operatingContext)
            {
                // The dictionary throws ArgumentException on a duplicate key before any event is
                // raised, so the existing entry and subscribers are left untouched.
                m_Dictionary.Add(key, value);
                // The Add event carries the context of the save. Remove and Clear pass a null
                // context instead.
                RaiseCollectionChanged(
                                       new CollectionChangedEventArgs(
                                                                      operatingContext,
                                                                      NotifyCollectionChangedAction.Add,
                                                                      value));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void RaiseCollectionChanged(CollectionChangedEventArgs e)
            {
                // Copying the delegate to a local keeps a handler unsubscribing on another thread
                // from turning the field null between the check and the call.
                var handler = CollectionChanged;
                handler?.Invoke(this, e);
            }

            #endregion
        }

        #endregion

        #region Nested type: CollectionChangedEventArgs

        /// <summary>
        /// Provides event data for the <see cref="ModelDefinitionResourceLookup.CollectionChanged" />
        /// event.
        /// </summary>
        protected class CollectionChangedEventArgs : EventArgs
        {
            #region Properties

            /// <summary>
            /// Gets the operating context.
            /// </summary>
            public IOperatingContext OperatingContext
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;

                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }

            /// <summary>
            /// Gets the action that causes the event.
            /// </summary>
            /// <value>
            /// One of the <see cref="NotifyCollectionChangedAction"/> values.
            /// </value>
            public NotifyCollectionChangedAction Action
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;

                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }

            /// <summary>
            /// Gets the affected model definition resources.
            /// </summary>
            public IEnumerable<IModelDefinitionResource> AffectedModelDefinitionResources
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;

                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="CollectionChangedEventArgs"/> class.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public CollectionChangedEventArgs(IOperatingContext operatingContext,
                                              NotifyCollectionChangedAction action,
                                              IEnumerable<IModelDefinitionResource> affectedModelDefinitionResources)
            {
                OperatingContext = operatingContext;
                Action = action;
                // The sequence is stored as given, not copied. Clear passes its own snapshot list,
                // while Add and Remove pass a one-element array.
                AffectedModelDefinitionResources = affectedModelDefinitionResources;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="CollectionChangedEventArgs"/> class.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public CollectionChangedEventArgs(IOperatingContext operatingContext,
                                              NotifyCollectionChangedAction action,
                                              params IModelDefinitionResource[] affectedModelDefinitionResources) : this(operatingContext, action, (IEnumerable<IModelDefinitionResource>)affectedModelDefinitionResources)
            {
            }

            #endregion
        }

        #endregion
    }
}
