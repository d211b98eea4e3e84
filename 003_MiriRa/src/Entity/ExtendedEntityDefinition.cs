/*
 * Represents an entity definition that extends another entity, which EntityDefinitionService looks
 * up by extendedEntityId. Name and RootDescription are always read from that extended entity.
 * BasedOn and Namespace come from it only when nothing is set locally, and Tags come from it on
 * the first read. The ExtendedEntity getter fetches a clone of the extended entity lazily and
 * fetches it again once the service's LastUpdateTimestamp passes the timestamp cached here.
 * InvalidateExtendedEntityCache and UpdateMergeSource force the next read to fetch again.
 * PerformModelSpecificUpdateFrom copies the last known name and merge source from another extended
 * definition.
 */
namespace MiriRa.Entity {
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Common;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using MiriRa.BoundedContext;
    using MiriRa.Common;
    using MiriRa.Taxonomy;
    using MiriRa.TypeDefinition;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class ExtendedEntityDefinition : EntityDefinition, IExtendedEntityDefinition {

        /// <summary>
        /// Holds the cached clone of the extended entity. It is not serialized, so it is null after
        /// deserialization, and the next ExtendedEntity read looks the entity up again by
        /// extendedEntityId.
        /// </summary>
        [field: NonSerialized]
        private IEntityDefinition extendedEntity;

        /// <summary>
        /// Identifier of the extended entity. It is serialized and is the only link ExtendedEntity
        /// has for fetching the entity again.
        /// </summary>
        private Identifier extendedEntityId;
        /// <summary>
        /// Holds the service's LastUpdateTimestamp from the last fetch. Setting it to 0 makes the
        /// cache stale on the next read whenever the service timestamp is above 0.
        /// </summary>
        private long extendedEntityLastCachedTimestamp;

        /// <summary>
        /// Filled from the extended entity on the first Tags read, or set through the Tags setter.
        /// Fetching the extended entity again does not clear it.
        /// </summary>
        private TagCollection cachedTags;

        private string lastKnownName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExtendedEntityDefinition(string lastKnownName, Identifier entityId, Identifier extendedEntityId, LibraryDco libraryDco):base(entityId, libraryDco) {
            LastKnownName = lastKnownName;
            this.extendedEntityId = extendedEntityId;
        }

        public virtual IEntityDefinition ExtendedEntity {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Fetches again when nothing is cached or the service has changed since the last
                // fetch. For example, a cached value of 10 with the service at 12 fetches again,
                // while 12 and 12 reuse the clone.
                if (extendedEntity == null || extendedEntityLastCachedTimestamp < EntityDefinitionService.Current.LastUpdateTimestamp) {
                    extendedEntityLastCachedTimestamp = EntityDefinitionService.Current.LastUpdateTimestamp;
                    // Stores a clone rather than the object the service returned. If FindById
                    // returns null, calling Clone throws a NullReferenceException.
                    extendedEntity = (IEntityDefinition) (EntityDefinitionService.Current.FindById(extendedEntityId)).Clone();
                }

                return extendedEntity;
            }
        }

        public override bool HasMissingDependency {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Reading MergedFrom goes through ExtendedEntity, so this check can trigger a
                // fetch of the extended entity.
                return IsMissingModel || (MergedFrom != null && MergedFrom.IsMissingModel);
            }
        }

        public override string Name {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // lastKnownName is not consulted here; the name always comes from the extended
                // entity.
                return ExtendedEntity.Name;
            }
        }

        public override IEntityDefinition BasedOn {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // A locally stored base takes precedence; otherwise the extended entity's base is
                // returned.
                if (base.BasedOn != null) {
                    return base.BasedOn;
                } else {
                    return ExtendedEntity.BasedOn;
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                SetBasedOn(value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetBasedOn(IEntityDefinition value) {
            // Stores the value only when the extended entity already has a base and value is
            // non-null. In every other case the call does nothing and raises no change event.
            if (ExtendedEntity.BasedOn != null && value != null) {
                base.SetBasedOn(value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BasedOn)));
            }
        }

        public override NamespaceInfo Namespace {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                if (base.Namespace != null) {
                    return base.Namespace;
                }

                return ExtendedEntity.Namespace;
            }
        }

        public override TagCollection Tags {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // The first read keeps the extended entity's Tags reference, and later reads
                // return that same collection.
                if (cachedTags == null) {
                    cachedTags = ExtendedEntity.Tags;
                }

                return cachedTags;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                // Assigning the collection already held returns before the immutability guard is
                // reached.
                if (Equals(cachedTags, value)) {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable object: {this}");

                // Null or empty collections are ignored, so this setter cannot clear the tags. A
                // non-empty collection replaces the cache and raises a change event.
                if (value != null && value.Count > 0) {
                    cachedTags = value;
                    OnPropertyChanged(nameof(Tags));
                }
            }
        }

        public override string RootDescription {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return MergedFrom.RootDescription; }
        }

        /// <summary>
        /// Another name for ExtendedEntity, used by HasMissingDependency, RootDescription and
        /// RefreshProperty.
        /// </summary>
        public IEntityDefinition MergedFrom {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ExtendedEntity; }
        }

        /// <summary>
        /// Returns the stored identifier without fetching the entity.
        /// </summary>
        public Identifier MergedFromId {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return extendedEntityId; }
        }

        public string LastKnownName {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return lastKnownName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                // The comparison is ordinal, so a change in letter case alone counts as a change
                // and raises LastKnownName.
                if (string.Equals(lastKnownName, value, StringComparison.Ordinal)) {
                    return;
                }

                lastKnownName = value;
                OnPropertyChanged(nameof(LastKnownName));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InvalidateExtendedEntityCache() {
            try {
                // Only the timestamp is reset. The cached clone stays until the next
                // ExtendedEntity read sees the service timestamp as newer.
                extendedEntityLastCachedTimestamp = 0;
            } catch (Exception exception) {
                ExceptionLogger.LogException(exception, "invalidating extended entity cache");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RefreshProperties() {
            try {
                // Managed properties are refreshed from both BasedOn and the extended entity
                // first, and then the process properties are reset.
                EntityDefinitionPropertyHelper.RefreshManagedProperties(this, BasedOn, ExtendedEntity);
                EntityDefinitionPropertyHelper.ResetProcessProperties(this);
            } catch (Exception exception) {
                ExceptionLogger.LogException(exception, "refreshing properties on entity [{0}] from entity [{1}]", this, ExtendedEntity);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RefreshProperty(Identifier propertyId) {
            try {
                EntityDefinitionPropertyHelper.RefreshManagedProperty(this, propertyId, BasedOn, MergedFrom);
            } catch (Exception exception) {
                ExceptionLogger.LogException(exception, "refreshing property [{0}] on entity [{1}] from entity [{2}]", propertyId, this, ExtendedEntity);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Refresh() {
            try {
                // Fetches a fresh clone directly but leaves extendedEntityLastCachedTimestamp
                // unchanged. A later ExtendedEntity read can therefore fetch again if that
                // timestamp is behind the service's.
                extendedEntity = (IEntityDefinition)(EntityDefinitionService.Current.FindById(extendedEntityId)).Clone();

                RefreshProperties();

            } catch (Exception exception) {
                ExceptionLogger.LogException(exception, "refreshing entity [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMergeSource(Identifier mergeSourceId) {
            try {
                // Clearing the clone makes the next ExtendedEntity read fetch by the new
                // identifier, whatever the timestamps are.
                extendedEntity = null;
                extendedEntityId = mergeSourceId;
            } catch (Exception exception) {
                ExceptionLogger.LogException(exception, "updating merge source on entity [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformModelSpecificUpdateFrom(IEntityDefinition sourceModelDefinition, IOperatingContext operatingContext) {
            try {
                Guard.State(IsClone, "Cannot update a cloned entity.");
                base.PerformModelSpecificUpdateFrom(sourceModelDefinition, operatingContext);
                // The immutability flag is lowered only for the copy below and raised again at the
                // end.
                IsImmutable = false;

                // The cast throws InvalidCastException if the source is not an
                // IExtendedEntityDefinition.
                var sourceExtendedModelDefinition = (IExtendedEntityDefinition)sourceModelDefinition;

                LastKnownName = sourceExtendedModelDefinition.LastKnownName;
                // Takes over the source's merge source and drops the cached clone; the next call
                // also zeroes the timestamp.
                UpdateMergeSource(sourceExtendedModelDefinition.MergedFromId);
                InvalidateExtendedEntityCache();

                IsImmutable = true;
            } catch (Exception exception) {
                ExceptionLogger.LogException(exception, "updating entity [{0}] from entity [{1}]", this, sourceModelDefinition);
                throw;
            }
        }
    }
}
