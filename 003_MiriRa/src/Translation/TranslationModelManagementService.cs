/*
 * Works out which entity, type or view element pack stands in for a given model object, computes
 * disambiguated ("normalized") names, and rewrites `Uses` lines in view files to point at those
 * replacements. Most public members branch on the project type: Galaxy projects mostly return the
 * input or use direct inheritance, while other project types run an analysis of which extended
 * entities are "in use". Results are memoised in five concurrent dictionaries keyed by definition
 * Id. Each dictionary is cleared lazily when its definition service reports a newer
 * LastUpdateTimestamp, and all of them are cleared on project load and at build start. The
 * replacement entity cache is also tied to the single operating context it was filled for.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.View;
using MiriRa.Enumeration;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.Translation
{
    /// <summary>
    /// Global service for working with objects in the model
    /// </summary>
    [SingletonAttribute]
    public class TranslationModelManagementService : ITranslationModelManagementService
    {
        #region Singleton Instance

        /// <summary>
        /// Singleton instance of the model management service
        /// </summary>
        public static ITranslationModelManagementService Current => ServiceFactory.Current.GetSingleton<ITranslationModelManagementService>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs the model management service
        /// </summary>
        public TranslationModelManagementService()
        {
            // The dictionaries are created once and afterwards only cleared, so every Retrieve*
            // helper hands back the same instance. Apart from the replacement entity cache, they
            // are keyed by definition Id alone, whatever operating context the caller passes.
            this.extensionInUseCache = new ConcurrentDictionary<Identifier, bool>();
            this.implementationEntityUsedCache = new ConcurrentDictionary<Identifier, bool>();
            this.replacementEntityCache = new ConcurrentDictionary<Identifier, IEntityDefinition>();
            this.replacementElementPackCache = new ConcurrentDictionary<Identifier, IViewElementPackDefinition>();
            this.normalizedNameCache = new ConcurrentDictionary<Identifier, string>();

            // Loading a project drops every memoised result and zeroes the timestamps, so the next
            // lookup starts from the freshly loaded model.
            ProjectLoadedEvent.SubscribeUsing(
                data =>
                {
                    // Reset all stored caches
                    this.ResetCaches();
                });

            // Each build also starts with empty caches, so no build reuses results computed before
            // it began.
            BuildBeginEvent.SubscribeUsing(
                data =>
                {
                    // Reset all stored caches
                    this.ResetCaches();
                });
        }

        #endregion

        /// <summary>
        /// Lazy invalidation: if the entity definition service now reports a later
        /// LastUpdateTimestamp than the one stored, the cache is emptied and the stamp advanced.
        /// For example, a stored 0 and a reported 17 clear the cache and store 17, and a later call
        /// that still sees 17 returns the cache untouched.
        /// </summary>
        private ConcurrentDictionary<Identifier, bool> RetrieveExtensionInUseCache()
        {
            if (this.extensionInUseCacheTimestamp < EntityDefinitionService.Current.LastUpdateTimestamp)
            {
                this.extensionInUseCacheTimestamp = EntityDefinitionService.Current.LastUpdateTimestamp;
                this.extensionInUseCache.Clear();
            }
            return this.extensionInUseCache;
        }

        /// <summary>
        /// Same timestamp scheme as the extension-in-use cache, also driven by the entity
        /// definition service.
        /// </summary>
        private ConcurrentDictionary<Identifier, bool> RetrieveImplementationEntityUsedCache()
        {
            if (this.implementationEntityUsedCacheTimestamp < EntityDefinitionService.Current.LastUpdateTimestamp)
            {
                this.implementationEntityUsedCacheTimestamp = EntityDefinitionService.Current.LastUpdateTimestamp;
                this.implementationEntityUsedCache.Clear();
            }
            return this.implementationEntityUsedCache;
        }

        /// <summary>
        /// Element pack replacements depend on view element pack definitions, so this cache follows
        /// that service's timestamp rather than the entity service's.
        /// </summary>
        private ConcurrentDictionary<Identifier, IViewElementPackDefinition> RetrieveReplacementElementPackCache()
        {
            if (this.replacementElementPackCacheTimestamp < ViewElementPackDefinitionService.Current.LastUpdateTimestamp)
            {
                this.replacementElementPackCacheTimestamp = ViewElementPackDefinitionService.Current.LastUpdateTimestamp;
                this.replacementElementPackCache.Clear();
            }
            return this.replacementElementPackCache;
        }

        /// <summary>
        /// Normalized names depend on entity ancestry, so they are invalidated by the entity
        /// definition service's timestamp.
        /// </summary>
        private ConcurrentDictionary<Identifier, string> RetrieveNormalizedNameCache()
        {
            if (this.normalizedNameCacheTimestamp < EntityDefinitionService.Current.LastUpdateTimestamp)
            {
                this.normalizedNameCacheTimestamp = EntityDefinitionService.Current.LastUpdateTimestamp;
                this.normalizedNameCache.Clear();
            }
            return this.normalizedNameCache;
        }

        #region ITranslationModelManagementService Members

        /// <summary>
        /// Retrieves whether the given entity is derived
        /// </summary>
        /// <param name="entityDefinition">Entity definition (mandatory)</param>
        /// <returns><c>true</c> if the given entity is derived; otherwise, <c>false</c></returns>
        public bool IsDerivedEntity(IEntityDefinition entityDefinition)
        {
            try
            {
                // In translation projects, ancestors that share the entity's name are variants of
                // the same entity, so only an ancestor with a different name makes it derived.
                // Ancestors named [Order, Order] for an entity named Order give false, and [Order,
                // Document] give true. Other project types rely on the stored IsDerived flag.
                return ProjectDefinition.Current.ProjectType == ProjectType.TranslationProject
                           ? EntityDefinitionService.Current.FindAncestors(entityDefinition).Any(ancestor => ancestor.Name != entityDefinition.Name)
                           : entityDefinition.IsDerived;
            }
            catch (Exception ex)
            {
                // Like every public member here, this logs the input for context and rethrows with
                // `throw;`, so the original exception and stack trace still reach the caller.
                ExceptionLogger.LogException(ex, "determining whether the entity is derived [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Find the canonical version of a given entity
        /// </summary>
        /// <param name="entityDefinition">Entity definition (mandatory)</param>
        /// <returns></returns>
        public IEntityDefinition FindCanonicalEntity(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The input is returned unchanged unless one of the cases below picks another
                // definition.
                var result = entityDefinition;

                // An extension is kept only if it, or some other extended entity among its
                // ancestors, is in use in this context. Otherwise the entity it was merged from is
                // returned. With extension E and extended ancestor A, E stays when A is in use,
                // and E's MergedFrom is returned when neither is in use.
                if (entityDefinition is IExtendedEntityDefinition extendedDefinition)
                {
                    //NOTE: For SSG, extended entities are defined as multiple variants of the same entity with differing heirarchies
                    // When translating IDL, extensions represent a data transformation; the actual extensions need to be used to be
                    // able to transform data correctly as the data will be of those extended types, therefore the base version of the
                    // extension needs to be found so that the it can be determined which version was actually in use

                    if (!this.IsExtensionInUse(extendedDefinition, operatingContext)
                        && !(from currentAncestor in EntityDefinitionService.Current.FindAncestors(entityDefinition).OfType<IExtendedEntityDefinition>()
                            where !Equals(currentAncestor, entityDefinition)
                            where this.IsExtensionInUse(currentAncestor, operatingContext)
                            select currentAncestor).Any())
                    {
                        //NOTE: The extension being processed would not be used because its children are not in use anywhere in this context, so use the merge form
                        result = extendedDefinition.MergedFrom;
                    }
                }
                else
                {
                    // For a plain entity, the first extension in the context whose MergedFrom has
                    // the same Id stands for it. This is a linear scan over every definition in
                    // the context on each call.
                    var definition = EntityDefinitionService.Current.RetrieveDefinitions(operatingContext).OfType<IExtendedEntityDefinition>().FirstOrDefault(d => d.MergedFrom != null && d.MergedFrom.Id == entityDefinition.Id);
                    if (definition != null)
                    {
                        // The extension replaces the plain entity under the same in-use test as
                        // the extended branch above: the extension itself, or one of its other
                        // extended ancestors, must be in use. Otherwise the plain entity is
                        // returned.
                        if (this.IsExtensionInUse(definition, operatingContext))
                        {
                            result = definition;
                        }
                        else if ((from currentAncestor in EntityDefinitionService.Current.FindAncestors(definition).OfType<IExtendedEntityDefinition>()
                                  where !Equals(currentAncestor, definition)
                                  where this.IsExtensionInUse(currentAncestor, operatingContext)
                                  select currentAncestor).Any())
                        {
                            result = definition;
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding canonical version of entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether the given implementation entity is used (as its physical entity has not been split from it)
        /// </summary>
        /// <param name="entityDefinition">Entity definition (mandatory)</param>
        /// <param name="operatingContext"></param>
        /// <returns></returns>
        public bool IsUsedImplementationEntity(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Entities that are not extensions are never reported as used implementation
                // entities.
                var result = false;

                if (entityDefinition is IExtendedEntityDefinition extendedDefinition)
                {
                    // The extension's own modifications are checked first. The ancestor scan runs
                    // only when those don't already decide the result, and it stops at the first
                    // extended ancestor that counts as used.
                    if (this.IsImplementationExtensionUsed(extendedDefinition, operatingContext))
                    {
                        result = true;
                    }
                    else
                    {
                        //NOTE: If this this entity is an extended entity then check whether its ancestor extensions are used.
                        result = EntityDefinitionService.Current.FindAncestors(entityDefinition).OfType<IExtendedEntityDefinition>().Where(currentAncestor => !Equals(currentAncestor, entityDefinition)).Any(currentAncestor => this.IsImplementationExtensionUsed(currentAncestor, operatingContext));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether the implementation entity [{0}] is used ", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the replacement entity for a given entity.	
        /// </summary>
        /// <param name="entityDefinition">Entity definition (mandatory)</param>
        /// <param name="operatingContext"></param>
        /// <returns></returns>
        public IEntityDefinition FindReplacementEntity(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                IEntityDefinition result;
                ConcurrentDictionary<Identifier, IEntityDefinition> contextCache;
                bool isCached;
                // Fetching the cache and looking up the Id happen under one lock. The fetch may
                // clear the dictionary and switch it to this operating context, and that must not
                // interleave with the store further down.
                lock (this.replacementEntityCache)
                {
                    contextCache = this.RetrieveReplacementEntityCache(operatingContext);
                    isCached = contextCache.TryGetValue(entityDefinition.Id, out result);
                }

                // The lookup itself runs outside the lock. Two threads may therefore compute the
                // same entry at the same time; whichever TryAdd lands first is kept.
                if (!isCached)
                {
                    // In Galaxy projects only enumeration entities are replaced, by their most
                    // extended version in the context. Every other entity stands for itself.
                    if (ProjectDefinition.Current.ProjectType == ProjectType.GalaxyProject)
                    {
                        if (entityDefinition is IEnumerationEntityDefinition)
                        {
                            result = EntityDefinitionService.Current.FindMostExtendedVersion(entityDefinition, operatingContext);
                        }
                        else
                        {
                            result = entityDefinition;
                        }
                    }
                    else
                    {
                        // Every non-Galaxy project type goes through the translated replacement,
                        // which resolves same-name variants and extensions.
                        result = this.FindTranslatedReplacementEntity(entityDefinition, operatingContext);
                    }

                    lock (this.replacementEntityCache)
                    {
                        // The dictionary instance is shared across contexts. If another call
                        // switched it to a different operating context in the meantime, this
                        // result belongs to the old context and is not stored.
                        if (Equals(operatingContext, this.replacementEntityCacheContext))
                        {
                            // If another thread already stored a value for this Id, that stored
                            // value stays, and this call still returns its own result.
                            contextCache.TryAdd(entityDefinition.Id, result);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding replacement for entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the replacement type for a given entity definition
        /// </summary>
        /// <param name="typeDefinition">The type definition to find a replacement for (mandatory)</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>The replacement for the type</returns>
        public ITypeDefinition FindReplacementType(ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // A null type maps to null, which lets list recursion and callers pass optional
                // types straight through.
                if (typeDefinition == null)
                {
                    return null;
                }

                //NOTE: Check if the type is an entity
                var typeEntityDefinition = EntityDefinitionService.Current.FindById(typeDefinition.Id);
                // Type definitions are looked up by the Id of the replacement entity. This turns
                // the entity replacement back into a type.
                if (typeEntityDefinition != null)
                {
                    var matchingEntity = typeEntityDefinition.FindReplacementEntity(operatingContext);
                    return TypeDefinitionService.Current.FindById(matchingEntity.Id);
                }

                //NOTE: Check if the type is a view element pack, in which case return a complex type based on both classification and namespace
                var typeElementPackDefinition = ViewElementPackDefinitionService.Current.FindById(typeDefinition.Id);
                // Element pack types are replaced only in translation projects. In Galaxy projects
                // they fall through to the remaining checks.
                if (typeElementPackDefinition != null && ProjectDefinition.Current.ProjectType == ProjectType.TranslationProject)
                {
                    return this.FindElementPackType(operatingContext, typeElementPackDefinition);
                }

                //NOTE: Check if the type is a dynamic view element, in which case return the specific type if it exists
                var typeDynamicType = this.FindReplacementDynamicType(typeDefinition, operatingContext);
                // A non-null result means the type was a dynamic view element with a same-named
                // dynamic type on the replacement pack.
                if (typeDynamicType != null)
                {
                    return typeDynamicType;
                }

                //NOTE: Check if the type is a list, in which cae check the inner type definition and return a list if one is found
                if (typeDefinition.IsList() && !ReferenceEquals(typeDefinition, typeDefinition.InnerTypeDefinition))
                {
                    // The reference check in the condition above stops recursion when a list's
                    // inner type is the list itself. Nested lists recurse one level per call.
                    var innerReplacement = this.FindReplacementType(typeDefinition.InnerTypeDefinition, operatingContext);
                    // A new list wrapper is built only when the inner type actually changed;
                    // otherwise the original list type is returned further down. For example, a
                    // list of Order, where Order is replaced by its extension, becomes a new
                    // ListTypeDefinition of that extension.
                    if (!innerReplacement.Equals(typeDefinition.InnerTypeDefinition))
                    {
                        return new ListTypeDefinition(innerReplacement);
                    }
                }

                // Types that match no case above are their own replacement.
                return typeDefinition;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding replacement for type [{0}]", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the normalized name of a given entity
        /// </summary>
        /// <param name="entityDefinition">Entity definition (mandatory)</param>
        /// <returns></returns>
        public string RetrieveNormalizedQualifiedName(IEntityDefinition entityDefinition)
        {
            try
            {
                // The bare normalized name is computed and cached first; qualifying it with the
                // namespace is not cached.
                var normalizedName = this.RetrieveNormalizedName(entityDefinition);
                // An entity with no namespace yields only the normalized name. Otherwise the
                // namespace's QualifyName combines the two.
                return entityDefinition.Namespace == null
                           ? normalizedName
                           : entityDefinition.Namespace.QualifyName(normalizedName, true);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving normalized qualified name of entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the normalized name of a given entity
        /// </summary>
        /// <param name="entityDefinition">Entity definition (mandatory)</param>
        /// <returns></returns>
        public string RetrieveNormalizedName(IEntityDefinition entityDefinition)
        {
            try
            {
                // Only a cache miss computes the name; hits return the stored string directly.
                if (!this.RetrieveNormalizedNameCache().TryGetValue(entityDefinition.Id, out var normalizedName))
                {
                    if (this.HasAncestorWithSameName(entityDefinition))
                    {
                        // Appends the first four characters of the Id's string value so that a
                        // variant doesn't collide with its same-named ancestor. Name "Order" with
                        // Id value "a1b2c3d4" gives "Ordera1b2". Substring throws if the Id value
                        // is shorter than four characters.
                        normalizedName = entityDefinition.Name + entityDefinition.Id.Value.Substring(0, 4);
                    }
                    else
                    {
                        normalizedName = entityDefinition.Name;
                    }

                    // The cache is fetched again, so a model update since the lookup may already
                    // have cleared it. TryAdd keeps any value another thread stored first.
                    this.RetrieveNormalizedNameCache().TryAdd(entityDefinition.Id, normalizedName);
                }

                return normalizedName;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving normalized name of entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the normalized name for the given type definition
        /// </summary>
        /// <param name="typeDefinition">The type definition to retrieve the normalized name for (mandatory)</param>
        /// <returns>The normalized name of the type definition</returns>
        public string RetrieveNormalizedName(ITypeDefinition typeDefinition)
        {
            try
            {
                if (typeDefinition == null)
                {
                    return null;
                }

                //NOTE: Check if the type is an entity
                var typeEntityDefinition = EntityDefinitionService.Current.FindById(typeDefinition.Id);
                // A type that is itself an entity takes the entity's normalized name.
                if (typeEntityDefinition != null)
                {
                    return typeEntityDefinition.NormalizedName();
                }

                // For a wrapper type whose inner type is an entity, the inner entity's plain name
                // is swapped for its normalized name inside the wrapper's name. string.Replace
                // changes every occurrence, including ones that sit inside a longer word.
                if (typeDefinition.InnerTypeDefinition != null)
                {
                    var innerEntityDefinition = EntityDefinitionService.Current.FindById(typeDefinition.InnerTypeDefinition.Id);
                    if (innerEntityDefinition != null)
                    {
                        var innerTypeNormalizedName = innerEntityDefinition.NormalizedName();
                        return typeDefinition.Name.Replace(innerEntityDefinition.Name, innerTypeNormalizedName);
                    }
                }

                // Types with no entity behind them, directly or as inner type, keep their own
                // name.
                return typeDefinition.Name;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving normalized name of type [{0}]", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the normalized qualified name for the given type definition
        /// </summary>
        /// <param name="typeDefinition">The type definition to retrieve the normalized name for (mandatory)</param>
        /// <returns>The normalized qualified name of the type definition</returns>
        public string RetrieveNormalizedQualifiedName(ITypeDefinition typeDefinition)
        {
            try
            {
                if (typeDefinition == null)
                {
                    return null;
                }

                //NOTE: Check if the type is an entity
                var typeEntityDefinition = EntityDefinitionService.Current.FindById(typeDefinition.Id);
                // Same resolution as the unqualified overload, but it works on
                // LocalizedQualifiedName strings instead of Name.
                if (typeEntityDefinition != null)
                {
                    return typeEntityDefinition.NormalizedQualifiedName();
                }

                if (typeDefinition.InnerTypeDefinition != null)
                {
                    var innerEntityDefinition = EntityDefinitionService.Current.FindById(typeDefinition.InnerTypeDefinition.Id);
                    if (innerEntityDefinition != null)
                    {
                        var innerLocalizedQualifiedNormalizedName = innerEntityDefinition.NormalizedQualifiedName();
                        // The inner entity's localized qualified name is replaced by its
                        // normalized qualified name wherever it occurs in the wrapper's qualified
                        // name.
                        return typeDefinition.LocalizedQualifiedName.Replace(innerEntityDefinition.LocalizedQualifiedName, innerLocalizedQualifiedNormalizedName);
                    }
                }

                return typeDefinition.LocalizedQualifiedName;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving normalized qualified name of type [{0}]", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the logical descendants (rather than physical) of an entity
        /// </summary>
        /// <param name="entityDefinition">Entity definition (mandatory)</param>
        /// <param name="operatingContext"></param>
        /// <returns>List entity definitions that are direct descendants of the given entity, or <c>null</c></returns>
        public IEnumerable<IEntityDefinition> FindLogicalDescendants(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Galaxy projects use the physical direct descendants. Other project types skip
                // same-name variants to find the descendants that differ in name.
                return ProjectDefinition.Current.ProjectType == ProjectType.GalaxyProject
                               ? EntityDefinitionService.Current.FindDirectDescendants(entityDefinition, operatingContext)
                               : this.FindTranslatedLogicalDescendants(entityDefinition, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding logical descendants of entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the logical source of a derived entity property (ignoring derivations of Implementation entities)
        /// </summary>
        /// <param name="property">Property of a derived entity (mandatory)</param>
        /// <returns></returns>
        public EntityDefinitionProperty FindLogicalSourceProperty(EntityDefinitionProperty property)
        {
            try
            {
                if (ProjectDefinition.Current.ProjectType == ProjectType.GalaxyProject)
                {
                    // Galaxy projects take the inheritance source directly.
                    return property.InheritedFrom;
                }
                else
                {
                    // Walks up the SourceProperty chain, skipping sources owned by an entity with
                    // the same name as this property's owner, because those are variants of the
                    // same logical entity.
                    var sourceProperty = property.SourceProperty;

                    while (sourceProperty != null)
                    {
                        // For example, a property on Order copied from another Order variant,
                        // which in turn comes from Document, returns Document's property. If the
                        // chain ends first, the result is null.
                        if (sourceProperty.Owner.Name != property.Owner.Name)
                        {
                            break;
                        }

                        sourceProperty = sourceProperty.SourceProperty;
                    }

                    return sourceProperty;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding logical source of property [{0}]", property);
                throw;
            }
        }

        /// <summary>
        /// Finds the Originator Entity for a variable of a Translation P2IL Type
        /// </summary>
        /// <param name="variableDefinition">Variable for which to find Originator Entity (mandatory)</param>
        /// <param name="operatingContext">Operating context to use (mandatory)</param>
        /// <returns></returns>
        public IEntityDefinition FindOriginatorEntity(IVariableDefinition variableDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // A null variable, or one without an originator entity, always yields null.
                if (variableDefinition != null && variableDefinition.OriginatorEntity != null)
                {
                    if (ProjectDefinition.Current.ProjectType == ProjectType.GalaxyProject)
                    {
                        // In Galaxy projects, variables of enumeration type report no originator
                        // entity.
                        if (variableDefinition.DataType.ModelDefinition is IEnumerationEntityDefinition)
                        {
                            return null;
                        }

                        return variableDefinition.OriginatorEntity;
                    }
                    else
                    {
                        // Other project types search the originator's ancestry for the entity that
                        // changed this member's type.
                        return this.FindTranslatedOriginatorEntity(variableDefinition, operatingContext);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding originator entity of variable [{0}]", variableDefinition);
                throw;
            }
        }

        /// <summary>
        /// Determines whether a parent reference of a property has been modified relative to the parent definition
        /// </summary>
        /// <param name="entityDefinition">Entity owning the property (mandatory)</param>
        /// <param name="childProperty">Property for which the parent reference needs to be checked (mandatory)</param>
        /// <param name="operatingContext"></param>
        /// <returns></returns>
        public bool IsParentReferenceModified(IEntityDefinition entityDefinition, ChildEntityDefinitionProperty childProperty, IOperatingContext operatingContext)
        {
            try
            {
                IEntityDefinition parentEntityDefinition;

                // In translation projects the logical parent is the first ancestor with a
                // different name, which skips same-name variants. Other projects use the direct
                // BasedOn.
                if (ProjectDefinition.Current.ProjectType == ProjectType.TranslationProject)
                {
                    parentEntityDefinition = EntityDefinitionService.Current.FindFirstAncestorWithDifferentName(entityDefinition);
                }
                else
                {
                    parentEntityDefinition = entityDefinition.BasedOn;
                }

                if (parentEntityDefinition != null)
                {
                    // Both sides are compared after replacement, so an extension and its
                    // merged-from entity count as the same owner.
                    var parentReplacementEntity = parentEntityDefinition.FindReplacementEntity(operatingContext);
                    // Finds the nearest matching child property for the parent's replacement
                    // entity; when none is found, the reference is treated as unmodified.
                    var parentProperty = EntityDefinitionService.Current.FindNearestMatchingChildProperty(parentReplacementEntity, operatingContext);

                    if (parentProperty != null)
                    {
                        // Both owners are cast to IEntityDefinition, so a property owned by
                        // anything else throws InvalidCastException here.
                        var parentReplacementOwner = ((IEntityDefinition)parentProperty.Owner).FindReplacementEntity(operatingContext);
                        var entityOwner = ((IEntityDefinition)childProperty.Owner).FindReplacementEntity(operatingContext);
                        // The reference counts as modified when the two properties resolve to
                        // different replacement owners.
                        return !Equals(parentReplacementOwner, entityOwner);
                    }
                }

                // No logical parent, or no matching parent property, means there is nothing to
                // differ from.
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether parent reference of property [{0}] has been modified", childProperty);
                throw;
            }
        }

        /// <summary>
        /// Translates uses statements within view files contained within the destination view path
        /// </summary>
        /// <param name="destinationViewPath">Destintion view path (mandatory)</param>
        /// <param name="buildContext">Build context (mandatory)</param>
        public void TranslateViewFileUsesStatements(string destinationViewPath, IBuildContext buildContext)
        {
            try
            {
                var fileSystemService = FileSystemAccessService.Current;

                // Collects the files under the destination path with the four view extensions.
                // Only these files are read and rewritten.
                var viewFilePaths = fileSystemService.EnumerateFileSystemEntriesByExtension(destinationViewPath, new[] { "vpil", "vil", "veil", "vmil" }, false, true);

                // Multiline makes ^ and $ match at each line. A line matches when it holds `Uses`
                // and one dotted name made of letters, digits, underscores and dots. For "  Uses
                // Sales.Order  ", Prefix is "  Uses ", QualifiedName is "Sales.Order" and Suffix
                // is "  ".
                var usesRegEx = new Regex(@"^(?<Prefix>\s*Uses\s*)(?<QualifiedName>[A-Z0-9a-z_\.]+)(?<Suffix>\s*)$", RegexOptions.Multiline);

                foreach (var viewFilePath in viewFilePaths)
                {
                    var originalViewText = fileSystemService.ReadAllText(viewFilePath);
                    // Each matched line is rebuilt separately; names that resolve to no entity
                    // come back unchanged.
                    var newViewText = usesRegEx.Replace(originalViewText,
                         match =>
                         {
                             var prefix = match.Groups["Prefix"].Value;
                             var suffix = match.Groups["Suffix"].Value;
                             var qualifiedName = match.Groups["QualifiedName"].Value;

                             // The name is looked up in the global context, while the replacement
                             // is resolved with the build context acting as the operating context.
                             var entityDefinition = FindEntityByQualifiedName(qualifiedName);
                             if (entityDefinition != null)
                             {
                                 // The Uses line then names the replacement entity's normalized
                                 // qualified name instead of the original entity.
                                 qualifiedName = entityDefinition.FindReplacementEntity(buildContext).NormalizedQualifiedName();
                             }
                             else if (qualifiedName.EndsWith("History"))
                             {
                                 // For history names, the trailing "History" is stripped and the
                                 // base entity is looked up. "Sales.OrderHistory" looks up
                                 // "Sales.Order", and if that is found the result is the
                                 // replacement's normalized qualified name with "History"
                                 // appended. The $ anchor removes only a trailing occurrence.
                                 entityDefinition = FindEntityByQualifiedName(Regex.Replace(qualifiedName, "History$", String.Empty));
                                 if (entityDefinition != null)
                                 {
                                     qualifiedName = entityDefinition.FindReplacementEntity(buildContext).NormalizedQualifiedName() + "History";
                                 }
                             }

                             // Prefix and suffix whitespace are copied back verbatim, so only the
                             // name part of the line changes.
                             return String.Format("{0}{1}{2}", prefix, qualifiedName, suffix);
                         });

                    // Every enumerated file is written back, even when no Uses line changed.
                    fileSystemService.WriteFile(viewFilePath, newViewText);
                }
            }
            catch (Exception ex)
            {
                // The log entry names the destination directory, not the file being processed when
                // the failure happened.
                ExceptionLogger.LogException(ex, "translating uses statements for view file [{0}]", destinationViewPath);
                throw;
            }
        }

        /// <summary>
        /// Finds the replacement element pack definition for a given element pack definition
        /// </summary>
        /// <param name="elementPack">Element pack definition (mandatory)</param>
        /// <param name="operatingContext">Operating context (mandatory)</param>
        /// <returns></returns>
        public IViewElementPackDefinition FindReplacementElementPack(IViewElementPackDefinition elementPack, IOperatingContext operatingContext)
        {
            try
            {
                // Keyed by element pack Id; this cache is invalidated by the view element pack
                // service's timestamp.
                if (!this.RetrieveReplacementElementPackCache().TryGetValue(elementPack.Id, out var result))
                {
                    if (ProjectDefinition.Current.ProjectType == ProjectType.GalaxyProject)
                    {
                        result = elementPack;
                    }
                    else
                    {
                        // In non-Galaxy projects, the first extension whose MergedFrom equals the
                        // pack replaces it; otherwise the pack stands for itself.
                        var elementPackExtension = ViewElementPackDefinitionService.Current.RetrieveDefinitions(operatingContext).OfType<IExtendedViewElementPackDefinition>()
                            .FirstOrDefault(currentElementPack => Equals(currentElementPack.MergedFrom, elementPack));

                        result = elementPackExtension ?? elementPack;
                    }

                    this.RetrieveReplacementElementPackCache().TryAdd(elementPack.Id, result);
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding replacement for element pack [{0}]", elementPack);
                throw;
            }
        }

        #endregion

        #region Methods

        private static IEntityDefinition FindEntityByQualifiedName(string qualifiedName)
        {
            // Linear search over all entities in the global context for an exact
            // LocalizedQualifiedName match; the first match wins, and null is returned when none
            // matches.
            return EntityDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current).FirstOrDefault(entityDefinition => entityDefinition.LocalizedQualifiedName == qualifiedName);
        }

        private static Identifier RetrieveBaseTypeIdentifier(Identifier typeIdentifier)
        {
            // For a compound identifier the first GUID component is used as the base type Id.
            // First throws if there is none. Any other identifier is returned unchanged.
            return typeIdentifier is CompoundIdentifier compoundIdentifier ? compoundIdentifier.Identifiers.OfType<GuidIdentifier>().First() : typeIdentifier;
        }

        private ITypeDefinition FindReplacementDynamicType(ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            // HasFlag with the combined value requires both ViewElement and Dynamic to be set. The
            // type must also be backed by an element pack, and the project must be a translation
            // project.
            if (typeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElement | TypeDefinitionClassification.Dynamic) && typeDefinition.ModelDefinition is IViewElementPackDefinition typeElementPackDefinition && ProjectDefinition.Current.ProjectType == ProjectType.TranslationProject)
            {
                // The replacement pack's type is used only when it is a
                // ViewElementContainerTypeDefinitionAdapter. Any other type gives null through the
                // `as` cast.
                var typeElementPackDefinitionWrapper = this.FindElementPackType(operatingContext, typeElementPackDefinition) as ViewElementContainerTypeDefinitionAdapter;
                // Returns the dynamic type on the replacement pack with the same Name. Null,
                // meaning no such type or no dynamic types, lets FindReplacementType move on to
                // its list check.
                return typeElementPackDefinitionWrapper is { DynamicTypes: var typeElementPackDefinitionWrapperDynamicTypes } && typeElementPackDefinitionWrapperDynamicTypes.IsNotEmpty() ? typeElementPackDefinitionWrapperDynamicTypes.FirstOrDefault(dynamicType => dynamicType.Name == typeDefinition.Name) : null;
            }

            return null;
        }

        private void ResetCaches()
        {
            // Every dictionary is emptied, including the replacement entity cache, which the
            // timestamp helpers never clear on their own.
            this.extensionInUseCache.Clear();
            this.implementationEntityUsedCache.Clear();
            this.replacementElementPackCache.Clear();
            this.normalizedNameCache.Clear();
            this.replacementEntityCache.Clear();

            // Zero timestamps mean the next Retrieve* call adopts whatever positive
            // LastUpdateTimestamp the service reports. A null context forces the next replacement
            // lookup to rebind the cache.
            this.extensionInUseCacheTimestamp = 0;
            this.implementationEntityUsedCacheTimestamp = 0;
            this.replacementElementPackCacheTimestamp = 0;
            this.normalizedNameCacheTimestamp = 0;
            this.replacementEntityCacheTimestamp = 0;
            this.replacementEntityCacheContext = null;
        }

        private IEntityDefinition FindTranslatedOriginatorEntity(IVariableDefinition variableDefinition, IOperatingContext operatingContext)
        {
            // The search starts from the originator's replacement rather than the originator
            // itself.
            var entityDefinition = variableDefinition.OriginatorEntity.FindReplacementEntity(operatingContext);

            var ancestorGraph = EntityDefinitionService.Current.FindAncestorGraph(entityDefinition);
            var completedAncestorGraph = new Queue<IEntityDefinition>();
            // Each node of the ancestor graph is mapped to its replacement. Duplicates are dropped
            // and first-seen order is kept, so variants that share a replacement appear only once.
            // Queue.Contains is a linear scan.
            foreach (var definition in ancestorGraph)
            {
                var ancestor = definition.FindReplacementEntity(operatingContext);
                if (!completedAncestorGraph.Contains(ancestor))
                {
                    completedAncestorGraph.Enqueue(ancestor);
                }
            }

            // Compares each entity with the next one in the queue. For [C, B, A], C is checked
            // against B, then B against A. The first entity whose member type differs from the
            // next one's is returned. With fewer than two entries, the result is null.
            while (completedAncestorGraph.Count > 1)
            {
                var ancestorEntityDefinition = completedAncestorGraph.Dequeue();
                var parentEntityDefinition = completedAncestorGraph.Peek();

                // The variable's VariableId is used as the member name to look up in both types.
                if (this.IsMemberTypeModified(ancestorEntityDefinition, parentEntityDefinition, operatingContext, variableDefinition.VariableId))
                {
                    return ancestorEntityDefinition;
                }
            }

            return null;
        }

        private IEnumerable<IEntityDefinition> FindTranslatedLogicalDescendants(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            // The root is the last entity in the ancestor graph that shares the entity's name. If
            // there is none, the result is an empty set.
            var namespaceEntityAncestor = EntityDefinitionService.Current.FindAncestorGraph(entityDefinition).LastOrDefault(ancestor => ancestor.Name == entityDefinition.Name);

            var descendants = new HashSet<IEntityDefinition>();
            if (namespaceEntityAncestor != null)
            {
                // Takes the entity graph under that root, limited to the context, and keeps only
                // the same-named entities, which are the variants of this logical entity.
                var entities = EntityDefinitionService.Current.FindEntityGraph(namespaceEntityAncestor, operatingContext).InContext(operatingContext);
                descendants.UnionWith(entities.Where(currentEntity => currentEntity.Name == entityDefinition.Name));
            }

            var logicalDescendants = new HashSet<IEntityDefinition>();
            if (descendants.Any())
            {
                // Descendants of any variant that carry a different name are logical descendants.
                // The HashSet merges those reached through several variants.
                foreach (var descendant in descendants)
                {
                    var directDescendants = EntityDefinitionService.Current.FindDirectDescendants(descendant, operatingContext).Where(directDescendant => directDescendant.Name != entityDefinition.Name);
                    logicalDescendants.UnionWith(directDescendants);
                }
            }

            // Always a set, possibly empty, never null.
            return logicalDescendants;
        }

        private bool IsMemberTypeModified(IEntityDefinition ancestorEntityDefinition, IEntityDefinition parentEntityDefinition, IOperatingContext operatingContext, string memberName)
        {
            // The parent's type definition must implement ITypeMemberContainer; the `as` cast
            // yields null otherwise, and dereferencing Members then throws.
            var parentProperty = (TypeDefinitionService.Current.FindById(parentEntityDefinition.Id) as ITypeMemberContainer).Members
                .FirstOrDefault(member => member.MemberName == memberName);
            // A member the parent doesn't have can't have been modified relative to it.
            if (parentProperty != null)
            {
                var ancestorProperty = (TypeDefinitionService.Current.FindById(ancestorEntityDefinition.Id) as ITypeMemberContainer).Members
                    .FirstOrDefault(member => member.MemberName == memberName);

                // Both member types are replaced first, so swapping a type for its own extension
                // does not count as a change.
                var parentPropertyType = parentProperty.DataType.FindReplacementType(operatingContext);
                var ancestorPropertyType = ancestorProperty.DataType.FindReplacementType(operatingContext);

                // Types are compared by Id rather than by reference.
                return !Equals(parentPropertyType.Id, ancestorPropertyType.Id);
            }

            return false;
        }

        private bool IsExtensionInUse(IExtendedEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            // Each top-level query starts with a fresh guard set, so only entities visited in this
            // one query are skipped.
            var inProcessExtensions = new HashSet<IExtendedEntityDefinition>();
            return this.IsExtensionInUse(entityDefinition, operatingContext, inProcessExtensions);
        }

        /// <summary>
        /// Recursive check guarded by inProcessIds so that entities whose properties refer back to
        /// each other do not recurse forever. The nested call at the property loop passes the same
        /// guard set, so cycles are broken before any cache entry has been stored.
        /// </summary>
        private bool IsExtensionInUse(IExtendedEntityDefinition entityDefinition, IOperatingContext operatingContext, ICollection<IExtendedEntityDefinition> inProcessIds)
        {
            // A cache hit returns the stored answer without touching the guard set.
            if (!this.RetrieveExtensionInUseCache().TryGetValue(entityDefinition.Id, out var isInUse))
            {
                inProcessIds.Add(entityDefinition);

                // The extension is in use directly if any own or process property differs from its
                // source, or any enumeration entry was not merged. Union removes duplicates
                // between the two property lists.
                if (entityDefinition.Properties.Union(entityDefinition.ProcessProperties).Any(o => this.IsPropertyModified(o)) ||
                    entityDefinition.EnumerationEntries != null && entityDefinition.EnumerationEntries.Any(enumerationEntry => !enumerationEntry.IsMerged))
                {
                    isInUse = true;
                }
                else
                {
                    // Otherwise the extension counts as in use when the type behind any property's
                    // inner type is an extension that is itself in use. The first such property
                    // stops the loop.
                    var properties = entityDefinition.Properties.ToList();

                    if (properties.Any())
                    {
                        foreach (var property in properties)
                        {
                            var propertyType = TypeDefinitionService.Current.FindById(property.PropertyTypeId);
                            // The property type's InnerTypeDefinition is dereferenced for every
                            // property, so each one must have an inner type. Only extended
                            // entities are followed.
                            var propertyEntity = EntityDefinitionService.Current.FindById(propertyType.InnerTypeDefinition.Id) as IExtendedEntityDefinition;
                            if (propertyEntity != null && !inProcessIds.Contains(propertyEntity))
                            {
                                isInUse = this.IsExtensionInUse(propertyEntity, operatingContext, inProcessIds);
                                if (isInUse)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (!isInUse)
                    {
                        // As a last check, the nearest matching child property for this entity
                        // makes it in use when that property is modified. The full check is used
                        // here, with the ancestry flag set to true.
                        var parentProperty = EntityDefinitionService.Current.FindNearestMatchingChildProperty(entityDefinition, operatingContext);
                        if (parentProperty != null && this.IsPropertyModified(parentProperty, true))
                        {
                            isInUse = true;
                        }
                    }
                }

                // Both true and false results are stored, so later queries for this Id skip the
                // analysis until the cache is invalidated.
                this.RetrieveExtensionInUseCache().TryAdd(entityDefinition.Id, isInUse);
            }

            return isInUse;
        }

        private bool IsImplementationExtensionUsed(IExtendedEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            if (!this.RetrieveImplementationEntityUsedCache().TryGetValue(entityDefinition.Id, out var isUsed))
            {
                // Counts only this extension's own changes: no recursion into property types and
                // no parent property check. Properties are compared with the ancestry flag set to
                // false.
                if (entityDefinition.Properties.Union(entityDefinition.ProcessProperties).Any(o => this.IsPropertyModified(o, false)) ||
                    entityDefinition.EnumerationEntries != null && entityDefinition.EnumerationEntries.Any(enumerationEntry => !enumerationEntry.IsMerged))
                {
                    isUsed = true;
                }

                // False results are cached too.
                this.RetrieveImplementationEntityUsedCache().TryAdd(entityDefinition.Id, isUsed);
            }

            return isUsed;
        }

        private bool IsPropertyModified(EntityDefinitionProperty entityProperty, bool checkAncestory = true)
        {
            // A property with no source is new in this entity, so it counts as modified.
            if (entityProperty.SourceProperty == null)
            {
                return true;
            }

            var overriddenProperty = entityProperty.SourceProperty;
            // Properties that keep their source's type Id are unmodified.
            if (overriddenProperty != null && overriddenProperty.PropertyTypeId != entityProperty.PropertyTypeId)
            {
                // Compound type identifiers are reduced to their base GUID before resolving
                // entities. This way a list of an entity compares by the entity.
                var ancestorEntity = EntityDefinitionService.Current.FindById(RetrieveBaseTypeIdentifier(overriddenProperty.PropertyTypeId));
                var currentEntity = EntityDefinitionService.Current.FindById(RetrieveBaseTypeIdentifier(entityProperty.PropertyTypeId)) as IExtendedEntityDefinition;

                if (ancestorEntity != null && currentEntity != null)
                {
                    var currentEntityMergedFrom = currentEntity.MergedFrom;

                    // Retyping a property to an extension of the original type is not a
                    // modification. The set starts with the entity the new type was merged from.
                    var ancestors = new HashSet<IEntityDefinition> {currentEntityMergedFrom};

                    // When the flag is false, same-named ancestors of that merged-from entity are
                    // accepted as the original type as well.
                    if (!checkAncestory)
                    {
                        var currentEntityAncestors = EntityDefinitionService.Current.FindAncestors(currentEntityMergedFrom).Where(ancestor => ancestor.Name == currentEntityMergedFrom.Name);
                        ancestors.AddRange(currentEntityAncestors);
                    }

                    // For example, a source typed Order and a new type OrderExt merged from Order
                    // give false, while a new type Customer gives true.
                    if (ancestors.Any(ancestor => Equals(ancestor, ancestorEntity)))
                    {
                        return false;
                    }
                }

                // A type change that can't be explained as an extension swap, or whose types don't
                // both resolve, counts as a modification.
                return true;
            }

            return false;
        }

        private bool HasAncestorWithSameName(IEntityDefinition entityDefinition)
        {
            // Only Galaxy projects suffix names, so in every other project type the normalized
            // name equals the plain name.
            return ProjectDefinition.Current.ProjectType == ProjectType.GalaxyProject && EntityDefinitionService.Current.FindAncestors(entityDefinition).Any(ancestorEntity => ancestorEntity.Name == entityDefinition.Name && !Equals(ancestorEntity, entityDefinition));
        }

        private IEntityDefinition FindTranslatedReplacementEntity(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            IEntityDefinition result;

            // An extension goes straight to its canonical entity.
            if (entityDefinition is IExtendedEntityDefinition entityExtension)
            {
                result = entityExtension.FindCanonicalEntity(operatingContext);
            }
            else
            {
                // A plain entity is first lifted to the last same-named entity in its entity
                // graph. Without one, the entity itself is used, and that definition's canonical
                // entity is the result.
                var ancestorGraph = EntityDefinitionService.Current.FindEntityGraph(entityDefinition, operatingContext);
                var namespaceEntityAncestor = ancestorGraph.Where(currentEntity => currentEntity.Name == entityDefinition.Name).LastOrDefault();

                if (namespaceEntityAncestor == null)
                {
                    namespaceEntityAncestor = entityDefinition;
                }

                result = namespaceEntityAncestor.FindCanonicalEntity(operatingContext);
            }
            return result;
        }

        private ITypeDefinition FindElementPackType(IOperatingContext operatingContext, IViewElementPackDefinition elementPackDefinition)
        {
            // Matches extensions by the concrete ExtendedViewElementPackDefinition class, taking
            // the first whose MergedFrom equals the pack.
            var elementPackDefinitionExtension = ViewElementPackDefinitionService.Current.RetrieveDefinitions(operatingContext).OfType<ExtendedViewElementPackDefinition>().FirstOrDefault(extension => Equals(extension.MergedFrom, elementPackDefinition));

            // The type is looked up by the extension's Id when one exists, otherwise by the pack's
            // own Id.
            var typeIdentifier = elementPackDefinitionExtension?.Id ?? elementPackDefinition.Id;
            return TypeDefinitionService.Current.FindById(typeIdentifier);
        }

        private ConcurrentDictionary<Identifier, IEntityDefinition> RetrieveReplacementEntityCache(IOperatingContext operatingContext)
        {
            // Callers hold the lock on the dictionary. The cache is cleared when the model changed
            // or when a different operating context is used, so alternating calls with contexts A,
            // B, A clear it each time.
            if (this.replacementEntityCacheTimestamp < EntityDefinitionService.Current.LastUpdateTimestamp || !Equals(operatingContext, this.replacementEntityCacheContext))
            {
                this.replacementEntityCacheTimestamp = EntityDefinitionService.Current.LastUpdateTimestamp;
                this.replacementEntityCacheContext = operatingContext;
                this.replacementEntityCache.Clear();
            }
            return this.replacementEntityCache;
        }

        #endregion

        #region Instance Fields

        /// <summary>
        /// Extension Id to whether that extension is in use; filled by the recursive in-use check.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, bool> extensionInUseCache;

        /// <summary>
        /// Extension Id to whether it counts as a used implementation entity; filled from its own
        /// property and enumeration changes only.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, bool> implementationEntityUsedCache;

        /// <summary>
        /// Entity Id to its normalized name, before namespace qualification.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, string> normalizedNameCache;

        /// <summary>
        /// Entity Id to replacement entity. The entries are valid only for the context held in
        /// replacementEntityCacheContext.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, IEntityDefinition> replacementEntityCache;

        /// <summary>
        /// Element pack Id to its replacement pack.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, IViewElementPackDefinition> replacementElementPackCache;

        /// <summary>
        /// Last entity service timestamp the extension-in-use cache was validated against; 0 after
        /// a reset.
        /// </summary>
        private long extensionInUseCacheTimestamp;

        private long implementationEntityUsedCacheTimestamp;

        /// <summary>
        /// The operating context the replacement entity cache currently holds entries for. It is
        /// compared with Equals and is null after a reset.
        /// </summary>
        private IOperatingContext replacementEntityCacheContext;

        private long normalizedNameCacheTimestamp;

        private long replacementElementPackCacheTimestamp;

        /// <summary>
        /// Entity service timestamp for the replacement entity cache; it is checked together with
        /// the context.
        /// </summary>
        private long replacementEntityCacheTimestamp;

        #endregion
    }
}
