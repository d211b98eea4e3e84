/*
 * Presents an entity definition, identified only by its Id, as a type definition. The backing
 * definition is fetched again from EntityDefinitionService.Current on every access, so each member
 * sees the service's current state rather than a snapshot. CreateComplexType builds the member
 * layout: a base type from the extension chain, one member per managed property through the nested
 * visitor, then a parent member for child entities. CreateEnumWrapper separately turns entities
 * with enumeration entries into a lookup list or enum type, and the visitor calls it so
 * child-entity properties are typed by that wrapper when one exists. Failures in cloning, wrapping
 * and visiting are logged with context and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Entity
{
    public class EntityTypeDefinitionAdapter : TypeDefinitionAdapter, IProcessDefinitionContainer
    {
        /// <summary>
        /// Each use performs a lookup by Id, so a method that touches EntityDefinition several
        /// times performs several lookups.
        /// </summary>
        private IEntityDefinition EntityDefinition => EntityDefinitionService.Current.FindById(Id);

        public EntityTypeDefinitionAdapter(Identifier entityId, IOperatingContext operatingContext)
            : base(entityId, operatingContext) { }

        public override object Clone()
        {
            try
            {
                // The copy carries only the Id and operating context; because the definition is
                // looked up by Id it sees the same entity, and IsClone marks it as a copy.
                return new EntityTypeDefinitionAdapter(Id, OperatingContext) { IsClone = true };
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "cloning type [{0}]", new object[] { this });
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        public override TypeDefinitionClassification Classification
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Every entity gets these two flags; an entity whose enumeration entries are
                // supported, for example, ends up with Entity, SupportsUiListConversion and
                // EnumEntryProvider.
                var classification = TypeDefinitionClassification.Entity | TypeDefinitionClassification.SupportsUiListConversion;
                if (EntityDefinitionService.Current.SupportsEnumerationEntries(EntityDefinition, OperatingContext))
                {
                    classification |= TypeDefinitionClassification.EnumEntryProvider;
                }

                return classification;
            }
        }

        public IComplexTypeDefinition CreateEnumWrapper()
        {
            try
            {
                // The comparison is by Id, so a base entity that has been extended returns null
                // and only its most extended version yields a wrapper.
                if (EntityDefinitionService.Current.FindMostExtendedVersion(EntityDefinition, OperatingContext).Id != EntityDefinition.Id)
                {
                    // only create enum wrapper for the most extended version
                    return null;
                }

                // Having entries is not enough on its own; if the service does not support them
                // for this entity in this context, the method falls through to null.
                if (EntityDefinition.HasEnumerationEntries && EntityDefinitionService.Current.SupportsEnumerationEntries(EntityDefinition, OperatingContext))
                {
                    var type = EntityDefinitionService.Current.DetermineEntityType(EntityDefinition, OperatingContext);
                    // ChildList is tested before Child, so a child-list entity always gets a
                    // lookup list and never reaches the enum branch.
                    if (type.HasFlag(EntityType.ChildList))
                    {
                        var lookupListType = new LookupListTypeDefinition(this)
                                             {
                                                 IsDeclarable = false
                                             };

                        foreach (var entry in EntityDefinition.EnumerationEntries)
                        {
                            // Each entry adds one read-only member named by the sanitized value in
                            // the column named by EnumerationEntries.Key, typed by this adapter;
                            // three entries give three members.
                            lookupListType.AddReadOnlyMember(entry.DataValues[EntityDefinition.EnumerationEntries.Key].SanitizeIdentifier(), this);
                        }

                        return lookupListType;
                    }

                    var enumType = new EnumTypeDefinition(EntityDefinition, CreateEnumId(OperatingContext), true)
                                   {
                                       IsDeclarable = false,
                                       ModelDefinition = EntityDefinition
                                   };
                    // A Child entity that is not a ChildList gets no enum: the enumType built
                    // above is discarded and the method returns null.
                    if (!type.HasFlag(EntityType.Child))
                    {
                        foreach (var enumerationEntry in EntityDefinition.EnumerationEntries)
                        {
                            enumType.AddReadOnlyMember(enumerationEntry.DataValues[EntityDefinition.EnumerationEntries.Key].SanitizeIdentifier(), this);
                        }

                        return enumType;
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "creating enum wrapper for entity [{0}]", new object[] { EntityDefinition });
                throw;
            }
        }

        public override bool HasMembers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Child entities report members even with no managed properties, since
                // CreateParentMember can add a member pointing to the owning entity.
                return EntityDefinition.Properties.ManagedProperties.Any() || EntityDefinitionService.Current.DetermineEntityType(EntityDefinition, OperatingContext).HasFlag(EntityType.Child);
            }
        }

        public override IModelDefinition ModelDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return EntityDefinition; }
        }

        public IEnumerable<MiriRa.Process.IProcessDefinition> ProcessDefinitions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The source is read when the getter runs but Select runs on enumeration; an
                // overridden property contributes its overriding process definition instead of its
                // own.
                return EntityDefinition.ProcessProperties.Select(property =>
                                                                 {
                                                                     if (!property.IsOverridden)
                                                                     {
                                                                         return property.ProcessDefinition;
                                                                     }

                                                                     return property.OverriddenProcessDefinition;
                                                                 });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IComplexTypeDefinition CreateComplexType(IModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            var complexTypeDefinition = new ComplexTypeDefinition(modelDefinition);
            var entityDefinition = (IEntityDefinition)modelDefinition;
            // The base type comes from the first definition in the extension chain that has
            // BasedOn, and is set only when this definition also has BasedOn.
            var baseDefinition = EntityDefinitionService.Current.FindAllExtensions(entityDefinition, operatingContext, true).FirstOrDefault(definition => definition.BasedOn != null);
            if (baseDefinition != null && entityDefinition.BasedOn != null)
            {
                complexTypeDefinition.BaseTypeDefinition = TypeDefinitionService.Current.FindById(baseDefinition.BasedOn.Id);
            }

            // This is the nested visitor class, so child entity properties get the enum and list
            // handling defined below.
            var propertyTypeTranslatingVisitor = new TypeTranslatorEntityPropertyVisitor(complexTypeDefinition, operatingContext);
            foreach (var property in entityDefinition.Properties.ManagedProperties)
            {
                property.Accept(propertyTypeTranslatingVisitor);
            }

            // Runs after the property members are added, so the parent member comes last.
            CreateParentMember(entityDefinition, complexTypeDefinition);
            return complexTypeDefinition;
        }

        private CompoundIdentifier CreateEnumId(IOperatingContext o)
        {
            // The key prefix follows the entity type: "List" for a ChildList entity and "Enum"
            // otherwise, each keyed by the entity Id.
            var type = EntityDefinitionService.Current.DetermineEntityType(EntityDefinition, o);
            if (type.HasFlag(EntityType.ChildList))
            {
                return CompoundIdentifier.CreateKeyed("List", EntityDefinition.Id);
            }

            return CompoundIdentifier.CreateKeyed("Enum", EntityDefinition.Id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateParentMember(IEntityDefinition entityDefinition, ComplexTypeDefinition complexTypeDefinition)
        {
            // A null result means no matching child property was found, and then no parent member
            // is added.
            var childEntityDefinitionProperty = EntityDefinitionService.Current.FindNearestMatchingChildProperty(entityDefinition, OperatingContext);
            if (childEntityDefinitionProperty != null)
            {
                var rootProperty = childEntityDefinitionProperty.FindRootProperty();
                // The member is named after the owner of the root property and typed, by Id only,
                // as the owner of the nearest matching property.
                complexTypeDefinition.AddReadOnlyMember(rootProperty.Owner.Name, new LazyComplexTypeDefinition(childEntityDefinitionProperty.Owner.Id));
                // Finds the member just added, by the same name it was given.
                var variableDefinition = complexTypeDefinition.Variables.FirstOrDefault(definition => definition.MemberName == rootProperty.Owner.Name);
                // When the nearest matching property's type differs from the root property's, the
                // parent member is attributed to this entity through OriginatorEntity.
                if (!Equals(rootProperty.PropertyTypeId, childEntityDefinitionProperty.PropertyTypeId))
                {
                    variableDefinition.OriginatorEntity = entityDefinition;
                }
            }
        }

        /// <summary>
        /// Shares the base visitor's name and changes only how child entity properties become
        /// members.
        /// </summary>
        private class TypeTranslatorEntityPropertyVisitor : MiriRa.TypeDefinition.TypeTranslatorEntityPropertyVisitor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public TypeTranslatorEntityPropertyVisitor(ComplexTypeDefinition complexTypeDefinition, IOperatingContext operatingContext)
                : base(complexTypeDefinition, operatingContext) { }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Visit(ChildEntityDefinitionProperty property)
            {
                try
                {
                    // A fresh adapter for the child entity serves as the default member type and
                    // as the source of its enum wrapper.
                    var adapter = new EntityTypeDefinitionAdapter(property.ChildEntityDefinition.Id, OperatingContext);
                    var typeDefinition = (IComplexTypeDefinition)adapter;
                    var enumTypeDefinition = adapter.CreateEnumWrapper();
                    if (enumTypeDefinition != null)
                    {
                        typeDefinition = enumTypeDefinition;
                    }

                    // A list property gets a ListTypeDefinition only when the chosen type is not
                    // already a list, so lists are never wrapped twice.
                    if (property.IsList && !typeDefinition.IsList())
                    {
                        typeDefinition = new ListTypeDefinition(adapter);
                    }

                    // Inherited properties that are overridden record the overriding model as
                    // originator; all others become plain members given by name and type Id.
                    if (property.IsInherited && property.IsAnyOverridden)
                    {
                        TypeDefinition.AddMember(new TypeMemberDefinition(property.Name, TypeDefinition, new LazyComplexTypeDefinition(typeDefinition.Id))
                                                 {
                                                     OriginatorEntity = (IEntityDefinition)property.OverrideOwnerModel
                                                 });
                    }
                    else
                    {
                        TypeDefinition.AddMember(property.Name, new LazyComplexTypeDefinition(typeDefinition.Id));
                    }
                }
                catch (Exception e)
                {
                    ExceptionLogger.LogException(e, "visiting child entity property [{0}]", new object[] { property });
                    throw;
                }
            }
        }
    }
}
