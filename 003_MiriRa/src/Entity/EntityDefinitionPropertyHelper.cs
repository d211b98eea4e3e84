/*
 * Builds the managed properties and process properties an entity definition acquires from its base
 * entity and from the entity it extends. Base-entity properties are copied onto the target with
 * CopyTo(entity), with InheritedFrom and SourceProperty set. Extension-source copies, marked with
 * MergedFrom, then replace them unless IsPropertyFromHigherSource decides the inherited copy wins.
 * Managed properties are keyed by Identifier and process properties by Name. The refresh methods
 * re-apply each property's earlier non-empty override mapping after rebuilding, and the public
 * entry points log failures through ExceptionLogger and rethrow them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
    /// <summary>
    /// Holds no state: every method receives the target entity and its sources as arguments, so the
    /// same entity can be refreshed repeatedly with different base or extension sources.
    /// </summary>
    internal static class EntityDefinitionPropertyHelper
    {
        /// <returns>Prepared Process Properties of given IEntityDefinition</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IEnumerable<ProcessEntityDefinitionProperty> PrepareProcessProperties(IEntityDefinition entity)
        {
            // Starts from copies of the base entity's process properties keyed by name; when
            // BasedOn is null the dictionary starts empty.
            var processPropDictionary = GetBaseProcessPropertyValuesAsDictionary(entity, entity.BasedOn);

            // Only extended entities contribute merged process properties; a null MergedFrom is
            // accepted and adds nothing.
            IExtendedEntityDefinition extensionEntity = entity as IExtendedEntityDefinition;
            if (extensionEntity != null)
            {
                var mergedEntity = extensionEntity.MergedFrom;

                GetMergedProcessPropertyValuesAsDictionary(entity, mergedEntity, processPropDictionary);
            }

            // Only process definitions owned by this entity and not marked corrective become
            // properties here; processes of other entities arrive solely through the copied base
            // and merged properties.
            var entityProcessDefinitions = entity.LibraryDefinition.ProcessDefinitions.Where(
                processDefinition => Equals(processDefinition.Owner, entity) && !processDefinition.IsCorrectiveProcess);

            foreach (var processDefinition in entityProcessDefinitions)
            {
                // A name match means the process was already acquired, so the existing copy is
                // kept (with its InheritedFrom or MergedFrom link) and given an override mapping
                // that points at the local definition's Id.
                if (processPropDictionary.TryGetValue(processDefinition.Name, out var foundProcessProp))
                {
                    // Apply empty OverrideMapping
                    foundProcessProp.ApplyOverride(new OverrideMapping(foundProcessProp.PropertyTypeId, processDefinition.Id));
                }
                else
                {
                    // Otherwise the process is new on this entity. For example, base has "Approve"
                    // and the entity defines "Approve" and "Close": Approve gets the override,
                    // Close is created here, and two entries are returned.
                    var newProcessProp = new ProcessEntityDefinitionProperty(processDefinition, processDefinition.Id, entity);
                    processPropDictionary[processDefinition.Name] = newProcessProp;
                }
            }

            // Runs after every copy has been forced mutable, so each returned process property
            // ends up with the entity's own IsImmutable flag.
            foreach (var propertyValue in processPropDictionary.Values)
            {
                propertyValue.IsImmutable = entity.IsImmutable;
            }

            // Returns the dictionary's value collection, a live view over the dictionary rather
            // than a separate list.
            return processPropDictionary.Values;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResetProcessProperties(IEntityDefinition entity)
        {
            // Any failure is logged with the entity for context and rethrown with a bare throw,
            // keeping the original stack trace.
            try
            {
                entity.ProcessProperties.ResetProcessProperties();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "resetting the process properties for the entity [{0}]", entity);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RefreshManagedProperties(IEntityDefinition entity, IEntityDefinition baseEntity, IEntityDefinition extensionSource)
        {
            try
            {
                // Non-empty effective mappings are captured into originalMappingLookup before
                // RemoveAcquiredProperties discards the old properties. ToDictionary throws if two
                // managed properties share an Id.
                var entityProperties = entity.Properties;

                // Create a dictionary of all the effective mappings from before
                var originalMappingLookup = entityProperties.ManagedProperties
                    .Where(property => property.EffectiveMapping != OverrideMapping.Empty)
                    .ToDictionary(property => property.Id, property => property.EffectiveMapping);

                // Create a dictionary of the new properties we're going to insert (properties from the parent and the model we extend from)
                var newPropertyLookup = GetBaseModelPropertyValues(entity, baseEntity);
                // Extension-source properties overwrite base copies with the same Id unless the
                // inherited copy comes from a higher source; Ids only the extension source has are
                // added.
                AddMergedPropertyModelValues(entity, extensionSource, newPropertyLookup);
                // Runs only after the whole replacement lookup is built, so an exception while
                // building it occurs before anything is removed.
                entityProperties.RemoveAcquiredProperties();

                // Add the new properties
                foreach (var property in newPropertyLookup.Values)
                {
                    // Child entity properties acquired from a base or extension source are made
                    // read-only on the target entity.
                    if (property is ChildEntityDefinitionProperty childEntityDefinitionProperty)
                    {
                        childEntityDefinitionProperty.IsReadOnly = true;
                    }

                    // If we have an existing mapping for ExtensionId or ExtensionSubtypeId, preserve it.
                    if (originalMappingLookup.TryGetValue(property.Id, out var effectiveMapping) && effectiveMapping != OverrideMapping.Empty)
                    {
                        // Restores the mapping the property had before the refresh, matched by Id.
                        // For example, property X with mapping M before the refresh gets M again
                        // on its freshly copied instance.
                        property.ApplyOverride(effectiveMapping);
                    }

                    // Every entry of the rebuilt lookup is added, whether it came from the base
                    // entity or the extension source.
                    entityProperties.AddManagedProperty(property);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "inheriting properties into entity [{0}] from entity [{1}]", entity, baseEntity);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RefreshManagedProperty(IEntityDefinition entity, Identifier propertyId, IEntityDefinition baseEntity, IEntityDefinition extensionSource)
        {
            try
            {
                // Stays Empty when the entity has no managed property with this Id yet, in which
                // case nothing is re-applied below.
                OverrideMapping originalMapping = OverrideMapping.Empty;
                var prevProp = entity.Properties.ManagedProperties.FirstOrDefault(property => property.Id == propertyId);
                if (prevProp != null)
                {
                    originalMapping = prevProp.EffectiveMapping;
                }

                // Takes the base copy first; GetMergedProperty may then replace it with the
                // extension source's copy. The result is null when neither source has the Id.
                var parentProperty = GetParentProperty(entity, propertyId, baseEntity);
                parentProperty = GetMergedProperty(entity, propertyId, extensionSource, parentProperty);

                // Remove it from the list in case its not getting inherited by entity anymore cause the model is a subentity
                entity.Properties.ClearManagedProperty(propertyId);
                // Add the new properties
                if (parentProperty != null)
                {
                    // Same read-only rule as in RefreshManagedProperties, applied to the single
                    // refreshed property.
                    if (parentProperty is ChildEntityDefinitionProperty childEntityDefinitionProperty)
                    {
                        childEntityDefinitionProperty.IsReadOnly = true;
                    }

                    // If we have an existing mapping for ExtensionId and ExtensionSubtypeId, preserve it.
                    if (originalMapping != OverrideMapping.Empty)
                    {
                        // Re-applies the mapping read from the previous instance before it was
                        // cleared.
                        parentProperty.ApplyOverride(originalMapping);
                    }

                    // Added only when some source still supplies the property; otherwise the clear
                    // above leaves it removed from the entity.
                    entity.Properties.AddManagedProperty(parentProperty);
                }
            }
            catch (Exception e)
            {
                // Uses an interpolated message naming the property, entity, base entity and
                // extension source instead of format arguments.
                ExceptionLogger.LogException(e, $"refreshing property {propertyId} into entity [{entity}] from parent entity [{baseEntity}] and extension source entity [{extensionSource}].");

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static EntityDefinitionProperty GetParentProperty(IEntityDefinition entity, Identifier propertyId, IEntityDefinition baseEntity)
        {
            // Returns null when there is no base entity or the base has no managed property with
            // this Id.
            EntityDefinitionProperty parentProperty = null;
            if (baseEntity != null)
            {
                var baseEntityPropertyClosure = baseEntity.Properties.ManagedProperties
                    .FirstOrDefault(property => property.Id == propertyId);
                if (baseEntityPropertyClosure != null)
                {
                    // Both InheritedFrom and SourceProperty point at the base's property; the
                    // source-priority checks later start from InheritedFrom and walk
                    // SourceProperty links.
                    parentProperty = baseEntityPropertyClosure.CopyTo(entity);
                    parentProperty.InheritedFrom = baseEntityPropertyClosure;
                    parentProperty.SourceProperty = baseEntityPropertyClosure;
                }
            }
            return parentProperty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static EntityDefinitionProperty GetMergedProperty(IEntityDefinition entity, Identifier propertyId, IEntityDefinition extensionSource, EntityDefinitionProperty parentProperty)
        {
            // The parent copy is the default result, kept when there is no extension source, the
            // source lacks the Id, or the inherited copy wins.
            var mergedProperty = parentProperty;
            if (extensionSource != null)
            {
                var mergedEntityPropertyClosure = extensionSource.Properties.ManagedProperties
                    .FirstOrDefault(property => property.Id == propertyId);
                // Same decision as AddMergedPropertyModelValues, applied to one Id; the priority
                // check receives the base entity's property, not the copy.
                if (mergedEntityPropertyClosure != null
                    && (parentProperty == null
                        || !IsPropertyFromHigherSource(parentProperty.InheritedFrom, mergedEntityPropertyClosure)))
                {
                    // Merged copies record MergedFrom and SourceProperty; InheritedFrom is not
                    // assigned here.
                    mergedProperty = mergedEntityPropertyClosure.CopyTo(entity);
                    mergedProperty.MergedFrom = extensionSource;
                    mergedProperty.SourceProperty = mergedEntityPropertyClosure;
                }
            }
            return mergedProperty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<Identifier, EntityDefinitionProperty> GetBaseModelPropertyValues(IEntityDefinition entity, IEntityDefinition baseEntity)
        {
            // Always returns a dictionary, empty when baseEntity is null, so callers can add
            // merged entries without a null check.
            var newPropertyLookup = new Dictionary<Identifier, EntityDefinitionProperty>();
            if (baseEntity != null)
            {
                foreach (var baseEntityProperty in baseEntity.Properties.ManagedProperties)
                {
                    var newProperty = baseEntityProperty.CopyTo(entity);

                    newProperty.InheritedFrom = baseEntityProperty;
                    newProperty.SourceProperty = baseEntityProperty;

                    // Indexer assignment rather than Add, so a repeated Id in the base's
                    // properties overwrites the earlier entry instead of throwing.
                    newPropertyLookup[newProperty.Id] = newProperty;
                }
            }
            return newPropertyLookup;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, ProcessEntityDefinitionProperty> GetBaseProcessPropertyValuesAsDictionary(IEntityDefinition entity, IEntityDefinition baseEntity)
        {
            var processPropDictionary = new Dictionary<string, ProcessEntityDefinitionProperty>();
            if (baseEntity != null)
            {
                // Each base process property is copied onto the target with IsImmutable cleared
                // and its inheritance links set.
                foreach (var processEntityDefinitionProperty in baseEntity.ProcessProperties)
                {
                    var newProcessProperty = processEntityDefinitionProperty.CopyTo(entity) as ProcessEntityDefinitionProperty;

                    // Should not be allowed to mark immutable for process properties
                    // Added for importing old models
                    newProcessProperty.IsImmutable = false;
                    newProcessProperty.InheritedFrom = processEntityDefinitionProperty;
                    newProcessProperty.SourceProperty = processEntityDefinitionProperty;

                    // Keyed by Name, because PrepareProcessProperties matches local process
                    // definitions by name.
                    processPropDictionary[newProcessProperty.Name] = newProcessProperty;
                }
            }

            return processPropDictionary;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddMergedPropertyModelValues(IEntityDefinition entity, IEntityDefinition extensionSource, Dictionary<Identifier, EntityDefinitionProperty> newPropertyLookup)
        {
            // A null extension source leaves the lookup unchanged.
            if (extensionSource != null)
            {
                foreach (var mergedEntityProperty in extensionSource.Properties.ManagedProperties)
                {
                    // Replace the element in the list if And ONLY if the property is merged and not inherited
                    newPropertyLookup.TryGetValue(mergedEntityProperty.Id, out var inheritedProperty);
                    // Replaces the entry when nothing was inherited for this Id or when the
                    // inherited copy does not come from a higher source.
                    if (inheritedProperty == null
                        || !IsPropertyFromHigherSource(inheritedProperty.InheritedFrom, mergedEntityProperty))
                    {
                        var newProperty = mergedEntityProperty.CopyTo(entity);
                        newProperty.MergedFrom = extensionSource;
                        newProperty.SourceProperty = mergedEntityProperty;

                        // Overwrites the inherited copy in place, so each Id keeps exactly one
                        // entry.
                        newPropertyLookup[newProperty.Id] = newProperty;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetMergedProcessPropertyValuesAsDictionary(IEntityDefinition entity, IEntityDefinition mergedEntity, Dictionary<string, ProcessEntityDefinitionProperty> processPropDictionary)
        {
            // Mirrors AddMergedPropertyModelValues for process properties, keyed by name instead
            // of Id.
            if (mergedEntity != null)
            {
                foreach (var processEntityDefinitionProperty in mergedEntity.ProcessProperties)
                {
                    processPropDictionary.TryGetValue(processEntityDefinitionProperty.Name, out var inheritedProcessProperty);

                    // Same precedence rule as for managed properties: a merged process property
                    // replaces the inherited one unless the inherited one comes from a higher
                    // source.
                    if (inheritedProcessProperty == null || !IsPropertyFromHigherSource(inheritedProcessProperty.InheritedFrom, processEntityDefinitionProperty))
                    {
                        var mergedPoperty = processEntityDefinitionProperty.CopyTo(entity) as ProcessEntityDefinitionProperty;

                        // Should not be allowed to mark immutable for process properties
                        // Added for importing old models
                        mergedPoperty.IsImmutable = false;
                        // Records the extension source as the origin, which sets merged process
                        // properties apart from base copies.
                        mergedPoperty.MergedFrom = mergedEntity;
                        mergedPoperty.SourceProperty = processEntityDefinitionProperty;

                        processPropDictionary[mergedPoperty.Name] = mergedPoperty;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the inherited property should be kept over the merged one. A local
        /// implementation found along its SourceProperty chain decides first. Otherwise, if the
        /// inherited property's owner is an extended entity, a simple property is compared by
        /// custom type and a child entity property by child entity definition. Any other property
        /// kind yields false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsPropertyFromHigherSource(EntityDefinitionProperty inheritedProperty, EntityDefinitionProperty mergedProperty)
        {
            bool isPropertyFromHigherSource = ComputeIsPropertyFromHigherSource(inheritedProperty);

            if (!isPropertyFromHigherSource && inheritedProperty.Owner is IExtendedEntityDefinition)
            {
                if (inheritedProperty is SimpleEntityDefinitionProperty inheritedSimpleProperty)
                {
                    isPropertyFromHigherSource = CompareCustomTypes(mergedProperty, inheritedSimpleProperty);
                }
                else if (inheritedProperty is ChildEntityDefinitionProperty inheritedChildEntityProperty)
                {
                    isPropertyFromHigherSource = CompareChildEntities(mergedProperty, inheritedChildEntityProperty);
                }
            }

            return isPropertyFromHigherSource;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ComputeIsPropertyFromHigherSource(EntityDefinitionProperty inheritedProperty)
        {
            bool isPropertyFromHigherSource = false;

            // Walks from the inherited property through SourceProperty while each owner is an
            // extended entity. For example, A (extended) to B (extended, local) returns true,
            // while A (extended) to C (not extended, local) stops at C and returns false.
            for (var testProperty = inheritedProperty; testProperty != null && testProperty.Owner is IExtendedEntityDefinition; testProperty = testProperty.SourceProperty)
            {
                if (testProperty.IsLocalImplementation)
                {
                    isPropertyFromHigherSource = true;
                    break;
                }
            }

            return isPropertyFromHigherSource;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CompareCustomTypes(EntityDefinitionProperty mergedProperty, SimpleEntityDefinitionProperty inheritedSimpleProperty)
        {
            bool isPropertyFromHigherSource = false;

            // Both data types must be complex types; otherwise the result is false.
            var inheritedCustomTypeDefinition = inheritedSimpleProperty.DataType.InnerTypeDefinition as IComplexTypeDefinition;
            var mergedCustomTypeDefinition = (mergedProperty as SimpleEntityDefinitionProperty).DataType.InnerTypeDefinition as IComplexTypeDefinition;

            if (inheritedCustomTypeDefinition != null && mergedCustomTypeDefinition != null)
            {
                // Climbs the inherited type's model through BasedOn, matching names against the
                // merged type's model. For example, an inherited Truck based on Vehicle against a
                // merged Vehicle returns true.
                for (var customType = (IEntityDefinition)inheritedCustomTypeDefinition.ModelDefinition; customType != null; customType = customType.BasedOn)
                {
                    if (customType.Name == mergedCustomTypeDefinition.ModelDefinition.Name)
                    {
                        isPropertyFromHigherSource = true;
                        break;
                    }
                }
            }

            return isPropertyFromHigherSource;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CompareChildEntities(EntityDefinitionProperty mergedProperty, ChildEntityDefinitionProperty inheritedChildEntityProperty)
        {
            bool isPropertyFromHigherSource = false;

            ChildEntityDefinitionProperty mergedPropertyAsChildEntityDefinitionProperty = mergedProperty as ChildEntityDefinitionProperty;

            // Climbs the inherited child entity through BasedOn, comparing names with the merged
            // property's child entity; a match means the inherited child entity is the same entity
            // or one derived from it.
            for (var mergedChildEntity = inheritedChildEntityProperty.ChildEntityDefinition; mergedChildEntity != null; mergedChildEntity = mergedChildEntity.BasedOn)
            {
                if (mergedChildEntity.Name == mergedPropertyAsChildEntityDefinitionProperty.ChildEntityDefinition.Name)
                {
                    isPropertyFromHigherSource = true;
                    break;
                }
            }

            return isPropertyFromHigherSource;
        }
    }
}
