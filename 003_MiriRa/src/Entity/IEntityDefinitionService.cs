#region

using System.Collections.Generic;
using System.Windows.Controls;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.CorrectionProcess;
using MiriRa.Data;
using MiriRa.Process;
using MiriRa.Project;

#endregion

namespace MiriRa.Entity
{
    /// <summary>
    /// Entity service with inheritance, extension and data entry support.
    /// </summary>
    public interface IEntityDefinitionService : IInheritanceService<IEntityDefinition>,
        IPropertiesProviderModelDefinitionServiceBase<IEntityDefinition>
    {
        /// <summary>
        /// Removes the correction process of the given type from an event; returns whether the
        /// change was applied.
        /// </summary>
        bool ApplyRemoveCorrectionProcessRefactoring(EventDefinition eventDefinition,
            CorrectionType correctionType,
            IOperatingContext operatingContext,
            IProjectDefinition projectDefinition);

        /// <summary>
        /// Removes an event across the project; returns whether the change was applied.
        /// </summary>
        bool ApplyRemoveEventRefactoring(
            EventDefinition eventDefinition,
            IOperatingContext operatingContext,
            IProjectDefinition projectDefinition);

        /// <summary>
        /// Whether the enumeration key can change without breaking references in the project.
        /// </summary>
        bool CanModifyEnumerationKey(
            IEntityDefinition entityDefinition,
            IOperatingContext operatingContext,
            IProjectDefinition projectDefinition);

        /// <summary>
        ///     Creates and returns a collection of DataEntries from an enumeration
        /// </summary>
        List<DataEntry> CreateDataEntriesFromEnumerations(IEntityDefinition entityDefinition);

        /// <summary>
        ///     Creates and returns a collection of DataEntries for events relative to the entity
        /// </summary>
        List<DataEntry> CreateDataEntriesFromEvents(IEntityDefinition entityDefinition);

        /// <summary>
        /// Creates a placeholder for a referenced entity that could not be found, so loading can go
        /// on.
        /// </summary>
        IEntityDefinition CreateMissingEntity(Identifier missingModelId, LibraryDco libraryDco,
            IModelDefinition baseModelDefinition = null);

        /// <summary>
        /// Overload that gives the placeholder a name.
        /// </summary>
        IEntityDefinition CreateMissingEntity(string entityName, Identifier missingModelId, LibraryDco libraryDco,
            IModelDefinition baseModelDefinition);

        /// <summary>
        /// Works out the EntityType flags from where the entity sits in the graph.
        /// </summary>
        EntityType DetermineEntityType(IEntityDefinition entityDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// Find all the defined aggregate translation keys.
        /// </summary>
        IList<string> FindAggregateTranslationKeys(IOperatingContext operatingContext);

        /// <summary>
        ///     Finds all extensions by looking at associated extensions.
        /// </summary>
        IEnumerable<IEntityDefinition> FindAllExtensions(IEntityDefinition entityDefinition, IOperatingContext operatingContext, bool inclusive = false);

        /// <summary>
        ///     Returns the complete ancestor graph.
        /// </summary>
        IEnumerable<IEntityDefinition> FindAncestorGraph(IEntityDefinition entity);

        /// <summary>
        ///     Returns the set of ancestors.
        /// </summary>
        IEnumerable<IEntityDefinition> FindAncestors(IEntityDefinition entity);

        /// <summary>
        /// Looks up an entity by name within the given context.
        /// </summary>
        IEntityDefinition FindByName(string entityName, IOperatingContext operatingContext);

        /// <summary>
        ///     Returns a complete collection of direct descendants (internal or external) for a given entity.
        /// </summary>
        /// <param name="baseEntity"></param>
        /// <param name="operatingContext"></param>
        /// <param name="includeLogicalDescendants"></param>
        /// <param name="inclusive"></param>
        /// <returns></returns>
        IEnumerable<IEntityDefinition> FindDirectDescendants(IEntityDefinition baseEntity,
            IOperatingContext operatingContext,
            bool includeLogicalDescendants, bool inclusive);

        /// <summary>
        ///     Returns a complete collection of direct descendants (internal or external) for a given entity.
        /// </summary>
        /// <param name="baseEntityId"></param>
        /// <param name="operatingContext"></param>
        IEnumerable<IEntityDefinition> FindDirectDescendants(Identifier baseEntityId, IOperatingContext operatingContext);

        /// <summary>
        ///     Returns the entire entity graph containing an entity.
        /// </summary>
        /// <param name="entityDefinition"></param>
        /// <param name="operatingContext"></param>
        /// <returns></returns>
        IEnumerable<IEntityDefinition> FindEntityGraph(IEntityDefinition entityDefinition,
            IOperatingContext operatingContext);

        /// <summary>
        ///     Find all user-defined extensions.
        /// </summary>
        IEnumerable<IEntityDefinition> FindExtensions(IEntityDefinition entityDefinition,
            IOperatingContext operatingContext, bool inclusive = false);

        /// <summary>
        /// Walks up the ancestors until it reaches one whose name differs.
        /// </summary>
        IEntityDefinition FindFirstAncestorWithDifferentName(IEntityDefinition entity);

        /// <summary>
        /// Returns the most recently modified extension.
        /// </summary>
        IEntityDefinition FindLastModifiedExtension(IEntityDefinition entityDefinition);

        /// <summary>
        /// Returns the most derived entity with the given name.
        /// </summary>
        IEntityDefinition FindMostDerivedEntity(string entityName, IOperatingContext operatingContext);

        /// <summary>
        /// Gets the last modified derived entity definition.
        /// </summary>
        IEntityDefinition FindMostExtendedVersion(IEntityDefinition entityDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// Gets the last modified derived entity definition.
        /// </summary>
        IEntityDefinition FindMostExtendedVersion(Identifier identifier, IOperatingContext operatingContext);

        /// <summary>
        /// Finds the child property closest to the given child entity.
        /// </summary>
        ChildEntityDefinitionProperty FindNearestMatchingChildProperty(IEntityDefinition childEntity,
            IOperatingContext operatingContext);

        /// <summary>
        /// Returns entities that do not depend on the given one.
        /// </summary>
        IEnumerable<IEntityDefinition> FindNonDependentEntityDefinitions(IEntityDefinition entityDefinition,
            IOperatingContext operatingContext);

        /// <summary>
        /// Returns the entity that owns the given child.
        /// </summary>
        IEntityDefinition FindParent(IEntityDefinition childEntity, IOperatingContext operatingContext);

        /// <summary>
        /// Returns the processes that override the given process property.
        /// </summary>
        IEnumerable<IProcessDefinition> FindProcessPropertyOverrides(ProcessEntityDefinitionProperty processProperty,
            IOperatingContext operatingContext);

        /// <summary>
        /// Maps a property to the column type that stores its value.
        /// </summary>
        DataValueColumnType GetDataValueColumnType(EntityDefinitionProperty property);

        /// <summary>
        /// Reads the entity name from its data carrier.
        /// </summary>
        string GetEntityName(ModelDefinitionDco entityDefinitionDco);

        /// <summary>
        /// Whether the entity differs from its stored state.
        /// </summary>
        bool IsEntityModified(IEntityDefinition updatedEntityDefinition);

        /// <summary>
        /// Stores the entity.
        /// </summary>
        void Persist(IEntityDefinition entityDefinition);

        /// <summary>
        /// Returns bases before derived entities.
        /// </summary>
        IList<IEntityDefinition> RetrieveEntitiesInInheritanceOrder(IEnumerable<IEntityDefinition> entityDefinitions);

        /// <summary>
        /// Whether the entity may hold enumeration entries.
        /// </summary>
        bool SupportsEnumerationEntries(IEntityDefinition entityDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// Rebuilds the enumeration entries of the entity.
        /// </summary>
        void UpdateEnumerationEntries(IEntityDefinition entityDefinition, IOperatingContext operatingContext, IProjectDefinition projectDefinition);

        /// <summary>
        /// Validates a set of data entries.
        /// </summary>
        IEnumerable<ValidationResult> ValidateDataEntries(IEnumerable<DataEntry> dataEntries);

        IEnumerable<ValidationResult> ValidateDataEntry(DataEntry dataEntry);
    }
}
