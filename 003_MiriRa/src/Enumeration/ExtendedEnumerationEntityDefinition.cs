namespace MiriRa.Enumeration
{
    using System;
    using System.Linq;
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Entity;
    using TypeDefinition;

    /// <summary>
    ///     Contains functionality specific to the enumeration entity model.
    /// </summary>
    public class ExtendedEnumerationEntityDefinition : EnumerationEntityDefinition, IExtendedEntityDefinition
    {
        /// <summary>
        ///     The wrapped <see cref="IExtendedEntityDefinition" /> instance.
        /// </summary>
        private readonly IExtendedEntityDefinition _extendedEntityDefinition;

        /// <summary>
        ///     The enumeration's entries.
        /// </summary>
        private EnumerationEntryCollection _enumerationEntries;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExtendedEnumerationEntityDefinition" /> class.
        /// </summary>
        /// <param name="lastKnownName">The merge source name as last known in the designs.</param>
        /// <param name="entityId">The identifier of the entity.</param>
        /// <param name="extendedEntityId">The identifier of the entity being extended.</param>
        /// <param name="libraryDco">The library this enumerations belongs to.</param>
        public ExtendedEnumerationEntityDefinition(string lastKnownName, Identifier entityId, Identifier extendedEntityId, LibraryDco libraryDco)
            : base(entityId, libraryDco)
        {
            _extendedEntityDefinition = new ExtendedEntityDefinition(lastKnownName, entityId, extendedEntityId, libraryDco);
        }

        /// <summary>
        ///     Gets a value indicating whether the model definition's dependencies are satisfiable, meaning either the
        ///     model definition itself is valid to load from the database as a Renravel item, or there is a merge definition for
        ///     this model definition that is valid to load from the database as a Renravel item.
        /// </summary>
        public override bool HasMissingDependency
        {
            // A missing dependency is reported when this enumeration's own model is missing, or
            // when a merge source exists and its model is missing; having no merge source counts
            // as satisfied.
            get { return IsMissingModel || (MergedFrom != null && MergedFrom.IsMissingModel); }
        }

        /// <summary>
        ///     Gets the enumerations entries for the enum.
        /// </summary>
        public override EnumerationEntryCollection EnumerationEntries
        {
            get { return _enumerationEntries; }
            set
            {
                // Assigning the same collection instance is accepted as a no-op, so code that
                // writes back the current value does not throw. Any other value is rejected,
                // because the entries are rebuilt only by refresh and update.
                if (Equals(_enumerationEntries, value))
                {
                    return;
                }

                throw new NotSupportedException("Cannot change the enumeration entries collection of an extended entity.");
            }
        }

        /// <summary>
        ///     Gets the name of the entity definition.
        /// </summary>
        public override string Name
        {
            // Name, namespace, tags, description, library and properties all come from the wrapped
            // extension definition, so they follow the extended enumeration rather than this
            // entity's own stored values.
            get { return _extendedEntityDefinition.Name; }
        }

        /// <summary>
        ///     Gets the entity from which this entity is based on.
        /// </summary>
        public override IEntityDefinition BasedOn
        {
            get { return _extendedEntityDefinition.BasedOn; }
            set { _extendedEntityDefinition.SetBasedOn(value); }
        }

        /// <summary>
        ///     Gets the namespace information for this instance.
        /// </summary>
        public override NamespaceInfo Namespace
        {
            get { return _extendedEntityDefinition.Namespace; }
        }

        /// <summary>
        ///     Gets the tags of the extended entity.
        /// </summary>
        public override Taxonomy.TagCollection Tags
        {
            get { return _extendedEntityDefinition.Tags; }
        }

        /// <summary>
        ///     Gets the description of the <see cref="IEntityDefinition" />'s root.
        /// </summary>
        public override string RootDescription
        {
            get { return _extendedEntityDefinition.RootDescription; }
        }

        /// <summary>
        ///     Gets the library the <see cref="IEntityDefinition" /> belongs to.
        /// </summary>
        public override Project.ILibraryDefinition LibraryDefinition
        {
            get { return _extendedEntityDefinition.LibraryDefinition; }
        }

        /// <summary>
        ///     Gets the properties of this <see cref="IEntityDefinition" />.
        /// </summary>
        public override EntityDefinitionPropertyCollection Properties
        {
            get { return _extendedEntityDefinition.Properties; }
        }

        /// <summary>
        ///     Gets a value indicating whether the model component in question
        ///     is different from the parent it is based on or extended.
        /// </summary>
        public override bool IsDifferentFromParent
        {
            // The enumeration differs from its parent when any property is implemented locally or
            // any entry is not merged. A null entry collection counts as having no entries.
            get { return Properties.Any(p => p.IsLocalImplementation) || (EnumerationEntries != null && EnumerationEntries.Any(s => !s.IsMerged)); }
        }

        /// <summary>
        ///     Gets the nodes extended by this node.
        /// </summary>
        public IEntityDefinition ExtendedEntity
        {
            get { return _extendedEntityDefinition.ExtendedEntity; }
        }

        /// <summary>
        ///     Gets or sets the last known name of the merge from definition.
        /// </summary>
        public string LastKnownName
        {
            get { return _extendedEntityDefinition.LastKnownName; }

            set
            {
                // The comparison is ordinal, so a change in letter case alone still updates the
                // name and raises the change notification.
                if (string.Equals(LastKnownName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _extendedEntityDefinition.LastKnownName = value;
                OnPropertyChanged(nameof(LastKnownName));
            }
        }

        /// <summary>
        ///     Gets the definition from which this entity is merged.
        /// </summary>
        public IEntityDefinition MergedFrom
        {
            get { return _extendedEntityDefinition.MergedFrom; }
        }

        /// <summary>
        ///     Gets the identifier of the entity from which this entity is merged.
        /// </summary>
        public Identifier MergedFromId
        {
            get { return _extendedEntityDefinition.MergedFromId; }
        }

        /// <summary>
        ///     Invalidates the extended entity cache.
        /// </summary>
        public void InvalidateExtendedEntityCache()
        {
            // The exception is logged with context and then rethrown, so callers still see the
            // original failure.
            try
            {
                _extendedEntityDefinition.InvalidateExtendedEntityCache();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "invalidating extended entity cache");
                throw;
            }
        }

        /// <summary>
        ///     Updates the merged entity's identifier.
        /// </summary>
        /// <param name="mergeSourceId">The ID of the new merge source.</param>
        public void UpdateMergeSource(Identifier mergeSourceId)
        {
            try
            {
                _extendedEntityDefinition.UpdateMergeSource(mergeSourceId);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating merge source on enumeration [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Refreshes the properties defined in extended entities.
        /// </summary>
        public override void RefreshProperties()
        {
            try
            {
                _extendedEntityDefinition.RefreshProperties();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing properties on enumeration [{0}] from enumeration [{1}]", this, _extendedEntityDefinition.ExtendedEntity);
                throw;
            }
        }

        /// <summary>
        ///     Refreshes the properties defined in extended entities for a given <see cref="EntityDefinitionProperty" />.
        /// </summary>
        /// <param name="propertyId">The ID of the property to retrieve from the extended entity's properties.</param>
        public override void RefreshProperty(Identifier propertyId)
        {
            try
            {
                _extendedEntityDefinition.RefreshProperty(propertyId);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing property [{0}] on enumeration [{1}] from enumeration [{2}]", propertyId, this, _extendedEntityDefinition.ExtendedEntity);
                throw;
            }
        }

        /// <summary>
        ///     Refreshes all properties from the extended entity, including its merge.
        /// </summary>
        public override void Refresh()
        {
            try
            {
                // The wrapped definition is refreshed first, so the extended entity and properties
                // are current before the entries are rebuilt against them.
                _extendedEntityDefinition.Refresh();

                Refresh_Internal();
            }
            catch (Exception ex)
            {
                // This message reads ExtendedEntity.Id directly, unlike the guarded Try calls
                // elsewhere, so it depends on ExtendedEntity being non-null.
                ExceptionLogger.LogException(ex, "refreshing extended enumeration. ID = {0}", _extendedEntityDefinition.ExtendedEntity.Id);
                throw;
            }
        }

        /// <summary>
        ///     Creates an enumeration entry collection with the given name, and adds it to the model component.
        /// </summary>
        /// <param name="key">The name of the collection.</param>
        /// <returns>The newly created collection.</returns>
        public override EnumerationEntryCollection CreateEnumerationEntryCollection(string key)
        {
            try
            {
                Guard.State(IsImmutable, () => "Cannot modify an immutable entity: " + this);

                Guard.EmptyArgument(key, nameof(key));

                // This replaces any existing collection and drops its entries.
                _enumerationEntries = new EnumerationEntryCollection(this, key);

                return _enumerationEntries;
            }
            catch (Exception ex)
            {
                // The name is built inside ExceptionLogger.Try, so a failure while formatting it
                // does not replace the original exception.
                var extendedEnumerationName = ExceptionLogger.Try(() => Convert.ToString(_extendedEntityDefinition.ExtendedEntity));
                var logMessage = $"creating enumeration entry collection named {key} for {extendedEnumerationName}";
                ExceptionLogger.LogException(ex, logMessage);
                throw;
            }
        }

        /// <summary>
        ///     Clears the enumeration entries.
        /// </summary>
        public override void ClearEnumerationEntries()
        {
            try
            {
                if (EnumerationEntries == null)
                {
                    return;
                }
                // The key is reset only when none of the entries are merged. Local entries are
                // always removed.
                if (EnumerationEntries.All(entry => !entry.IsMerged))
                {
                    // The key is reset before the local entries are removed.
                    EnumerationEntries.Key = null;
                }

                EnumerationEntries.RemoveNonMergedEntries();
            }
            catch (Exception ex)
            {
                var extendedEnumerationName = ExceptionLogger.Try(() => Convert.ToString(ExtendedEntity));
                var logMessage = $"clearing enumeration entries for {extendedEnumerationName}";
                ExceptionLogger.LogException(ex, logMessage);
                throw;
            }
        }

        /// <summary>
        ///     Updates the entity definition based on the new version provided.
        /// </summary>
        /// <param name="sourceModelDefinition">The new version.</param>
        /// <param name="operatingContext">The operating context in which the update should be performed.</param>
        protected override void PerformModelSpecificUpdateFrom(IEntityDefinition sourceModelDefinition, BoundedContext.IOperatingContext operatingContext)
        {
            try
            {
                Guard.State(IsClone, "Cannot update a cloned enumeration.");

                base.PerformModelSpecificUpdateFrom(sourceModelDefinition, operatingContext);

                // The entity is made mutable only for the merge-source update and the cache
                // invalidation, and is made immutable again afterwards.
                IsImmutable = false;

                // The cast assumes the source is also an extended definition; any other type
                // throws InvalidCastException, which is logged and rethrown.
                var sourceEntityDefinition = (IExtendedEntityDefinition) sourceModelDefinition;
                UpdateMergeSource(sourceEntityDefinition.MergedFromId);

                // The cache is invalidated after the merge source changes, so the next read of the
                // extended entity resolves against the new source.
                InvalidateExtendedEntityCache();

                IsImmutable = true;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating enumeration [{0}] from enumeration [{1}]", this, sourceModelDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Updates the enumeration entries based on the current enumeration entries and the source enumeration entity
        ///     definition.
        /// </summary>
        /// <param name="sourceEntityDefinition">
        ///     The processing stage definition where the enumeration entries originate from.
        /// </param>
        protected override void UpdateEnumerationEntriesFrom(IEntityDefinition sourceEntityDefinition)
        {
            try
            {
                if (sourceEntityDefinition.HasEnumerationEntries)
                {
                    // The new collection is keyed as in the source and linked to the extended
                    // entity.
                    _enumerationEntries = new EnumerationEntryCollection(
                        this,
                        sourceEntityDefinition.EnumerationEntries.Key,
                        this._extendedEntityDefinition.ExtendedEntity);

                    foreach (var entry in sourceEntityDefinition.EnumerationEntries)
                    {
                        // Each source entry is replaced by a copy owned by this entity, so the
                        // source's entry objects are not shared.
                        _enumerationEntries.Replace(entry, entry.CopyTo(this));
                    }
                }
                else
                {
                    // A source without entries leaves this enumeration with no collection at all,
                    // rather than an empty one.
                    _enumerationEntries = null;
                }
            }
            catch (Exception ex)
            {
                var thisString = ExceptionLogger.Try(() => Convert.ToString(_extendedEntityDefinition.ExtendedEntity));
                var sourceEntityDefinitionString = ExceptionLogger.Try(() => Convert.ToString(sourceEntityDefinition));
                var logMessage = $"updating enumeration entries on {thisString} from {sourceEntityDefinitionString}";
                ExceptionLogger.LogException(ex, logMessage);
                throw;
            }
        }

        /// <summary>
        ///     Refreshes the local enumeration items to reflect the extended enumeration's items.
        /// </summary>
        private void Refresh_Internal()
        {
            // The name stays null when there are no local entries. In that case the property match
            // below fails and nothing is carried over.
            string entryCollectionName = null;

            var mergedEnumerationEntries = Enumerable.Empty<EnumerationEntry>().ToList();

            if (_enumerationEntries != null && _enumerationEntries.Any())
            {
                entryCollectionName = _enumerationEntries.Key;

                // This is a snapshot of the current entries, taken before _enumerationEntries is
                // replaced further down.
                mergedEnumerationEntries = _enumerationEntries.ToList();
            }

            var extendedEnumerationDefinition = (EnumerationEntityDefinition) ExtendedEntity;

            var matchedProperty = Properties.ManagedProperties.FirstOrDefault(property => property.Name == entryCollectionName);

            // Local entries are kept only when the extended enumeration's key matches the local
            // key and a managed property with that name exists. For example, local key "A" against
            // extended key "B" discards every local entry.
            if ((extendedEnumerationDefinition.HasEnumerationEntries && extendedEnumerationDefinition.EnumerationEntries.Key != entryCollectionName) || matchedProperty == null)
            {
                mergedEnumerationEntries.Clear();
            }

            if (extendedEnumerationDefinition.HasEnumerationEntries)
            {
                // When the extended enumeration has entries, the collection takes the extended key
                // and is linked to the extended entity.
                _enumerationEntries = new EnumerationEntryCollection(this, extendedEnumerationDefinition.EnumerationEntries.Key, _extendedEntityDefinition.ExtendedEntity);
            }
            else
            {
                // EnumerationEntries still returns the old collection at this point. It is
                // non-null here, because any non-merged entries in the snapshot came from it.
                // Without local entries the result is null instead of an empty collection.
                _enumerationEntries = mergedEnumerationEntries.Any(entry => !entry.IsMerged) ? new EnumerationEntryCollection(this, EnumerationEntries.Key) : null;
            }

            if (_enumerationEntries != null)
            {
                foreach (var entry in mergedEnumerationEntries)
                {
                    // Only local entries are re-added. Merged ones are left to the collection
                    // linked to the extended entity.
                    if (!entry.IsMerged)
                    {
                        _enumerationEntries.Add(entry);
                    }
                }
            }
        }
    }
}
