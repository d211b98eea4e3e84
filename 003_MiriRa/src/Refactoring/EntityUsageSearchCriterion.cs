using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Specifies a criterion to use to search for entity usages.  
    /// </summary>
    public class EntityUsageSearchCriterion : SearchCriterion
    {
        /// <summary>
        /// Filled lazily on first use of ChildEntities and kept for the life of this criterion, so
        /// later model changes are not seen.
        /// </summary>
        private HashSet<IEntityDefinition> _childEntities;
        private HashSet<IEntityDefinition> _descendantEntities;
        private HashSet<ITypeDefinition> _descendantTypes;
        private HashSet<EntityDefinitionProperty> _entityRootProperties;
        private ITypeDefinition _entityTypeDefinition;

        /// <summary>
        /// Gets the entity to find.
        /// </summary>
        public IEntityDefinition EntityToFind { get; private set; }

        /// <summary>
        /// Gets the operating context.
        /// </summary>
        public IOperatingContext OperatingContext { get; private set; }

        /// <summary>
        /// Gets the descendant entities.
        /// </summary>
        protected HashSet<IEntityDefinition> DescendantEntities =>
            _descendantEntities ??
            (_descendantEntities =
                EntityDefinitionService.Current.FindDescendants(EntityToFind, OperatingContext).ToHashSet());

        /// <summary>
        /// Gets the descendant types.
        /// </summary>
        protected HashSet<ITypeDefinition> DescendantTypes =>
            _descendantTypes ??
            (_descendantTypes = TypeDefinitionService.Current.FindDescendants(EntityTypeDefinition, OperatingContext)
                .ToHashSet());

        /// <summary>
        /// Gets the entity root properties.
        /// </summary>
        protected HashSet<EntityDefinitionProperty> EntityRootProperties
        {
            get
            {
                // Built once and cached; properties whose root is owned by another entity are
                // dropped, so inherited members never count as matches here.
                if (_entityRootProperties == null)
                {
                    // Each property is replaced by its root property before the owner check, so an
                    // overriding property on this entity resolves to the one it came from.
                    IEnumerable<EntityDefinitionProperty> properties =
                        EntityToFind.Properties.Select(currentProperty => currentProperty.FindRootProperty())
                            .Where(o => Equals(o.Owner, EntityToFind));
                    _entityRootProperties = new HashSet<EntityDefinitionProperty>(properties);
                }

                return _entityRootProperties;
            }
        }

        /// <summary>
        /// Gets the child entities.
        /// </summary>
        protected HashSet<IEntityDefinition> ChildEntities
        {
            get
            {
                // Computed once per criterion; the set stays empty rather than null when the
                // entity has no child entity properties.
                if (_childEntities == null)
                {
                    _childEntities = new HashSet<IEntityDefinition>();
                    foreach (ChildEntityDefinitionProperty childEntityDefinitionProperty in EntityToFind.Properties
                        .ChildEntityProperties)
                    {
                        ChildEntityDefinitionProperty property =
                            childEntityDefinitionProperty.FindRootProperty() as ChildEntityDefinitionProperty;
                        // Owners are compared by name rather than by identity, so a root property
                        // on a different instance with the same name still qualifies.
                        if (property != null && Equals(property.Owner.Name, EntityToFind.Name))
                        {
                            // The third argument asks for descendants of the child entity; the
                            // whole set is added for each qualifying child property, and the
                            // HashSet drops duplicates.
                            IEnumerable<IEntityDefinition> descendants =
                                EntityDefinitionService.Current.FindDescendants(property.ChildEntityDefinition,
                                    OperatingContext, true);
                            _childEntities.AddRange(descendants);
                        }
                    }
                }

                return _childEntities;
            }
        }

        /// <summary>
        /// Gets the entity type definition.
        /// </summary>
        protected ITypeDefinition EntityTypeDefinition
            => _entityTypeDefinition ?? (_entityTypeDefinition =
                   TypeDefinitionService.Current.FindById(EntityToFind.Id));

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityUsageSearchCriterion" /> class.
        /// </summary>
        /// <param name="entityToFind">Specify the entity to find.</param>
        /// <param name="operatingContext">The operating context.</param>
        public EntityUsageSearchCriterion(IEntityDefinition entityToFind, [NotNull] IOperatingContext operatingContext)
        {
            // Both arguments are checked here so the lazy properties can dereference them without
            // null checks.
            Guard.NullArgument(entityToFind, "entityToFind");
            Guard.NullArgument(operatingContext, "operatingContext");
            EntityToFind = entityToFind;
            OperatingContext = operatingContext;
        }

        /// <summary>
        /// Indicates if this instance matches the specified entity definition and location.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="locationType">Specify the usage location type.</param>
        /// <param name="usageType">Contains the usage info.</param>
        /// <returns><see langword="true" /> if there is a match; otherwise, <see langword="false" />.</returns>
        public bool IsMatch(IEntityDefinition entityDefinition, UsageLocationType locationType, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(entityDefinition, "entityDefinition");
                usageType = UsageType.None;
                if (locationType == UsageLocationType.EntityDefinition)
                {
                    // Inside an entity definition location the entity itself counts as Self, not
                    // Explicit, so the caller can tell the definition apart from a reference to
                    // it.
                    if (Equals(entityDefinition, EntityToFind))
                    {
                        usageType = UsageType.Self;
                        return true;
                    }

                    // The first condition is always true at this point because the Self case has
                    // already returned.
                    if (!Equals(entityDefinition, EntityToFind) && this.DescendantEntities.Contains(entityDefinition))
                    {
                        usageType = UsageType.Descendant;
                        return true;
                    }

                    return false;
                }

                // Outside entity definitions a descendant wins over an explicit match: if the set
                // of descendants also holds the entity itself, the usage is reported as
                // Descendant.
                bool isMatch = this.DescendantEntities.Contains(entityDefinition);
                if (Equals(this.EntityToFind, entityDefinition) || isMatch)
                {
                    usageType = isMatch ? UsageType.Descendant : UsageType.Explicit;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Logged with the criterion text and rethrown unchanged, so the caller still sees
                // the original exception.
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }

        /// <summary>
        /// Matches the child entities of the entity to find, and their descendants, not the entity
        /// itself; null is never in the set, so it returns false.
        /// </summary>
        public bool IsChildEntityMatch(IEntityDefinition entityDefinition)
        {
            try
            {
                return this.ChildEntities.Contains(entityDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if entity [{0}] matches a child entity for criterion [{1}]", entityDefinition, this);
                throw;
            }
        }

        /// <summary>
        /// Indicates if this instance matches the specified type definition.
        /// </summary>
        /// <param name="typeDefinition">Specify the type definition.</param>
        /// <param name="usageType">Contains the usage type info.</param>
        /// <param name="matchingEntityDefinition">Contains the entity definition that matches the specified type definition.</param>
        /// <returns><see langword="true" /> if there is a match; otherwise, <see langword="false" />.</returns>
        public bool IsMatch(ITypeDefinition typeDefinition, out UsageType usageType,
            out IEntityDefinition matchingEntityDefinition)
        {
            try
            {
                Guard.NullArgument(typeDefinition, "typeDefinition");
                matchingEntityDefinition = null;
                usageType = UsageType.None;
                // Matching uses the inner type, so a type that wraps an entity type matches as if
                // it were that entity type.
                var innerType = typeDefinition.InnerTypeDefinition;
                // As with entity matching, a descendant type is reported as Descendant even when
                // it also equals the entity type.
                bool isMatch = this.DescendantTypes.Contains(innerType);
                if (Equals(innerType, EntityTypeDefinition) || isMatch)
                {
                    usageType = isMatch ? UsageType.Descendant : UsageType.Explicit;
                    // The matching entity is the inner type's model definition; it stays null if
                    // that definition is not an entity.
                    matchingEntityDefinition = typeDefinition.InnerTypeDefinition.ModelDefinition as IEntityDefinition;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }

        /// <summary>
        /// Indicates if this instance matches exclusively on the specified type definition; otherwise, <see langword="false" /> indicates
        /// that the type definition does not match any entity definition descendants.
        /// </summary>
        /// <param name="typeDefinition">Specify the type definition.</param>
        /// <returns><see langword="true" /> if there is an explicit match; otherwise, <see langword="false" />.</returns>
        public bool IsExplicitMatch(ITypeDefinition typeDefinition)
        {
            try
            {
                Guard.NullArgument(typeDefinition, "typeDefinition");
                // Only the exact entity type counts; descendants are not considered, unlike
                // IsMatch.
                return Equals(typeDefinition.InnerTypeDefinition, this.EntityTypeDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is explicitly matched", this);
                throw;
            }
        }

        /// <summary>
        /// Indicates if the specified model definition member is an entity root property owned by this instance's entity to find 
        /// with the specified member name.
        /// </summary>
        /// <param name="memberName">Specify the member name.</param>
        /// <returns><see langword="true" /> if there is a match; otherwise, <see langword="false" />.</returns>
        public bool IsMemberMatch(string memberName)
        {
            try
            {
                // Null or empty names return false before the root properties are built, and names
                // are compared with ordinal string equality.
                return memberName.IsNotEmpty() && this.EntityRootProperties.Any(property => Equals(property.Name, memberName));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if member [{0}] is matched for criterion [{1}]", memberName, this);
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() =>
            string.Format("EntityToFind: {0}", this.EntityToFind);
    }
}
