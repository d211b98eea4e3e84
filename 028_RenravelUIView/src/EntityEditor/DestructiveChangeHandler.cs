/*
 * Checks an edit first with TestChanges, which returns the changes together with texts that count
 * the affected data entries. ApplyDestructiveChanges then applies those changes using the same old
 * property. Both methods look through the same data entries: those of the edited entity plus those
 * of the definitions with pending changes, and only entries that hold a non-null value for the old
 * property's id.
 */
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;
using MiriRa.Data;
using MiriRa.Entity;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// Finds the changes of a property edit that lose existing data of the entity (and of the entities
    /// edited with it), and applies them to that data: a deleted property leaves the data entries, a
    /// changed data type or list kind clears the values; a property that becomes required is only reported.
    /// </summary>
    public static class DestructiveChangeHandler
    {
        /// <summary>
        /// A null old property means the property is new, so nothing is returned. The checks are
        /// independent, so one edit can produce several changes. For example, an optional simple
        /// property made required and changed from text to number yields both Required and
        /// DataType.
        /// </summary>
        public static List<DestructiveChange> TestChanges(IEntityDefinition entityDefinition, Dictionary<Identifier, IEntityDefinition> modelDefinitionsWithPendingChanges,
            EntityDefinitionProperty newProperty, EntityDefinitionProperty oldProperty)
        {
            var changes = new List<DestructiveChange>();
            if (oldProperty == null) return changes;

            // Counted once and used for every message, so all changes from this edit report the
            // same number.
            var valueCount = DataEntriesWithValue(entityDefinition, modelDefinitionsWithPendingChanges, oldProperty.Id).Count();
            if (newProperty == null)
                changes.Add(new DestructiveChange(DestructiveChangeType.Delete, oldProperty, null, Describe(valueCount, $"lose their {oldProperty.Name} value")));
            else
            {
                if (oldProperty.IsOptional && !newProperty.IsOptional)
                    changes.Add(new DestructiveChange(DestructiveChangeType.Required, oldProperty, newProperty, Describe(valueCount, $"need a {newProperty.Name} value")));
                // Data types are compared only when both versions are simple properties, and the
                // comparison uses Equals.
                if (oldProperty is SimpleEntityDefinitionProperty oldSimple && newProperty is SimpleEntityDefinitionProperty newSimple && !Equals(oldSimple.DataType, newSimple.DataType))
                    changes.Add(new DestructiveChange(DestructiveChangeType.DataType, oldProperty, newProperty, Describe(valueCount, $"lose their {oldProperty.Name} value (data type changed)")));
                if (oldProperty is ChildEntityDefinitionProperty oldChild && newProperty is ChildEntityDefinitionProperty newChild && oldChild.IsList != newChild.IsList)
                    changes.Add(new DestructiveChange(DestructiveChangeType.List, oldProperty, newProperty, Describe(valueCount, $"lose their {oldProperty.Name} value (list changed)")));
            }

            return changes;
        }

        public static void ApplyDestructiveChanges(IEnumerable<DestructiveChange> changes, IEntityDefinition entityDefinition,
            Dictionary<Identifier, IEntityDefinition> modelDefinitionsWithPendingChanges, EntityDefinitionProperty oldProperty, EntityDefinitionProperty newProperty)
        {
            // Either null means there is nothing to apply.
            if (changes == null || oldProperty == null) return;

            foreach (var change in changes)
            {
                // The matching entries are found again for each change and copied first, because
                // the loop removes or nulls the values the query filters on. Once a DataType
                // change has cleared the values, a later List change finds no entries, and
                // Required changes touch no data.
                foreach (var dataEntry in DataEntriesWithValue(entityDefinition, modelDefinitionsWithPendingChanges, oldProperty.Id).ToList())
                {
                    if (change.DestructiveChangeType == DestructiveChangeType.Delete)
                        dataEntry.RemovePropertyId(oldProperty.Id);
                    else if (change.DestructiveChangeType == DestructiveChangeType.DataType || change.DestructiveChangeType == DestructiveChangeType.List)
                        dataEntry.DataValues[oldProperty.Id].Value = null;
                }
            }
        }

        private static IEnumerable<DataEntry> DataEntriesWithValue(IEntityDefinition entityDefinition, Dictionary<Identifier, IEntityDefinition> modelDefinitionsWithPendingChanges, Identifier propertyId)
        {
            // Distinct keeps the edited entity from being handled twice when it is also in the
            // pending-changes dictionary. A null dictionary means only the edited entity is
            // searched.
            var entityDefinitions = new[] { entityDefinition }.Concat(modelDefinitionsWithPendingChanges?.Values ?? Enumerable.Empty<IEntityDefinition>()).Distinct();
            return entityDefinitions.Where(entity => entity.DataEntries != null).SelectMany(entity => entity.DataEntries)
                .Where(dataEntry => dataEntry.DataValues.Contains(propertyId) && dataEntry.DataValues[propertyId].Value != null);
        }

        // No description when no data entry holds a value, so the change is applied without asking.
        private static string Describe(int valueCount, string consequence)
        {
            // For example, 3 entries and "lose their Name value" give "3 data entries will lose
            // their Name value."
            return valueCount == 0 ? null : $"{valueCount} data entries will {consequence}.";
        }
    }
}
