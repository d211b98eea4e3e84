// ReSharper disable once CheckNamespace

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Project;
using MiriRa.Translation;

namespace MiriRa.Entity
{
    public class EntityILCodeGenerator : IEntityCodeGenerator
    {
        #region Attributes
        /// <summary>
        /// The static helpers below read this service, so it must be set through the constructor
        /// before Generate runs; it is a static field, so it holds the service from the most recent
        /// construction.
        /// </summary>
        private static IEntityDefinitionService _entityDefinitionService;
        #endregion
        #region Construction
        public EntityILCodeGenerator(IEntityDefinitionService entityDefinitionService)
        {
            _entityDefinitionService = entityDefinitionService;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Returns the generated IL text for a root entity, or null for any other entity, and logs
        /// then rethrows any exception.
        /// </summary>
        public string Generate(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The type is taken from the entity chosen by GetEntityForEntityTypeDetermination,
                // and the comparison is exact, so a value combining Root with other flags also
                // yields null.
                if (_entityDefinitionService.DetermineEntityType(GetEntityForEntityTypeDetermination(entityDefinition, operatingContext), operatingContext) != EntityType.Root) return null;
                var sb = new StringBuilder();
                // The writer appends into sb through a StringWriter, so sb holds the full output
                // once WriteIL returns.
                var writer = new EntityILTextWriter(new StringWriter(sb), operatingContext);
                // The visitor shares this writer, so property output lands in the same text as the
                // entity output.
                var visitor = BuildEntityPropertyVisitorFor(writer, operatingContext);
                WriteIL(entityDefinition, writer, visitor, operatingContext);
                return string.Concat(sb);
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "generating IL for entity [{0}]", entityDefinition);
                throw;
            }
        }

        private static void WriteIL(IEntityDefinition entityDefinition, EntityILTextWriter writer, IEntityDefinitionPropertyVisitor visitor, IOperatingContext operatingContext)
        {
            // The type comes from the entity chosen for type determination, while the name and
            // properties below come from the replacement entity.
            var entityType = _entityDefinitionService.DetermineEntityType(GetEntityForEntityTypeDetermination(entityDefinition, operatingContext), operatingContext);
            var normalizedEntityDefinition = entityDefinition.FindReplacementEntity(operatingContext);
            // Property writing is handed over as a callback, so WriteEntity decides when it runs
            // relative to the entity output.
            writer.WriteEntity(normalizedEntityDefinition.NormalizedQualifiedName(), entityType, () => WriteProperties(normalizedEntityDefinition, writer, visitor, operatingContext));
        }

        private static void WriteProperties(
            IEntityDefinition entityDefinition,
            EntityILTextWriter writer,
            IEntityDefinitionPropertyVisitor visitor,
            IOperatingContext operatingContext)
        {
            var description = entityDefinition.RootDescription;
            if (description.IsNotEmpty())
            {
                writer.WriteEntityDescription(description);
            }
            // Union drops duplicates, so a property listed in both collections is visited once.
            foreach (var property in entityDefinition.Properties.Union(entityDefinition.ProcessProperties))
            {
                property.Accept(visitor);
            }
            var childEntityDefinitionProperty = _entityDefinitionService.FindNearestMatchingChildProperty(entityDefinition, operatingContext);
            // A parent type change is written only when a nearest matching child property exists
            // and its parent reference is modified.
            if (childEntityDefinitionProperty != null && TranslationModelManagementService.Current.IsParentReferenceModified(entityDefinition, childEntityDefinitionProperty, operatingContext))
            {
                writer.WriteParentTypeChange(entityDefinition, childEntityDefinitionProperty);
            }
            if (entityDefinition.EnumerationEntries != null)
            {
                writer.WriteDataValues(entityDefinition.EnumerationEntries, entityDefinition.Properties.SimpleProperties.ToList());
            }
            var logicalDescendants = TranslationModelManagementService.Current.FindLogicalDescendants(entityDefinition, operatingContext);
            var entitiesIds = new HashSet<IEntityDefinition>();
            // Descendants are mapped to their replacements and collected in a set, so two
            // descendants with the same replacement are written once.
            entitiesIds.AddRange(from entity in logicalDescendants let _entity = entity.FindReplacementEntity(operatingContext) select _entity);
            var replacementEntity = entityDefinition.FindReplacementEntity(operatingContext);
            // Removing this entity's own replacement keeps the recursion below from writing the
            // entity inside itself; for example, if descendants A and B map to A and to this
            // entity, only A is written.
            entitiesIds.Remove(replacementEntity);
            if (entitiesIds.Any())
            {
                foreach (var entityDefReference in entitiesIds.Distinct())
                {
                    WriteIL(entityDefReference, writer, visitor, operatingContext);
                }
            }
        }

        /// <summary>
        /// Prefers the entity itself when it has the Child flag, then its replacement when that
        /// differs and has the Child flag, and otherwise falls back to the entity; for example, a
        /// non-child entity whose replacement is a child yields the replacement.
        /// </summary>
        private static IEntityDefinition GetEntityForEntityTypeDetermination(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            IEntityDefinition target = null;
            if (IsOfChild(entityDefinition, operatingContext))
            {
                target = entityDefinition;
            }
            else
            {
                var replacement = entityDefinition.FindReplacementEntity(operatingContext);
                if (!Equals(replacement, entityDefinition) && IsOfChild(replacement, operatingContext))
                {
                    target = replacement;
                }
            }
            return target ?? entityDefinition;
        }

        private static bool IsOfChild(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            var entityType = _entityDefinitionService.DetermineEntityType(entityDefinition, operatingContext);
            // HasFlag also accepts combined values that include Child.
            return entityType.HasFlag(EntityType.Child);
        }

        private IEntityDefinitionPropertyVisitor BuildEntityPropertyVisitorFor(EntityILTextWriter writer, IOperatingContext operatingContext)
        {
            EntityPropertyILGeneratorVisitor entityPropertyILGeneratorVisitor;
            // Implementation projects use the implementation-specific visitor, and all other
            // project types use the base visitor.
            if (ProjectDefinition.Current.ProjectType == Renravel.Dal.Interface.DataCarrier.Project.ProjectType.Implementation)
            {
                entityPropertyILGeneratorVisitor = new ImplementationEntityPropertyILGeneratorVisitor(writer, operatingContext);
            }
            else
            {
                entityPropertyILGeneratorVisitor = new EntityPropertyILGeneratorVisitor(writer, operatingContext);
            }

            // When the visitor reports a child entity, that entity's properties are written with
            // this same writer and visitor, nesting the child's output in the current entity's
            // output.
            entityPropertyILGeneratorVisitor.HandleChildEntity += (sender, eventArgs) => { WriteProperties(eventArgs.EntityDefinition, writer, entityPropertyILGeneratorVisitor, operatingContext); };
            return entityPropertyILGeneratorVisitor;
        }
        #endregion
    }
}
