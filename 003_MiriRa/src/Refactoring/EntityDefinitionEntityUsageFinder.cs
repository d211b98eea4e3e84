/*
 * Finds where the entity held by the search criterion appears inside one entity definition.
 * FindUsages first asks the criterion whether the definition itself matches. It then scans simple
 * properties by data type and child entity properties by child definition, adding an EntityUsage
 * for each hit. The usage type from the first check is reused in both loops: when it carries the
 * Descendant flag, tryMatchingNamespace also records properties whose root property is owned by
 * the searched entity.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class EntityDefinitionEntityUsageFinder : ModelDefinitionUsageFinder<IEntityDefinition>
    {
        /// <summary>
        /// Supplies the target entity and the matching rules; it is set once at construction and
        /// shared by every FindUsages call.
        /// </summary>
        private readonly EntityUsageSearchCriterion entityUsageSearchCriterion;

        public EntityDefinitionEntityUsageFinder(EntityUsageSearchCriterion entityUsageSearchCriterion)
        {
            this.entityUsageSearchCriterion = entityUsageSearchCriterion;
        }

        // ReSharper disable once RedundantNameQualifier
        public override IList<IFoundUsage> FindUsages(IEntityDefinition modelDefinition)
        {
            try
            {
                // ReSharper disable once RedundantNameQualifier
                var foundUsages = new System.Collections.Generic.List<IFoundUsage>();

                // search entities
                UsageType usageType;
                // usageType is assigned by this call whether or not it matches, because it is an
                // out parameter, and both loops below read it.
                if (this.entityUsageSearchCriterion.IsMatch(modelDefinition, UsageLocationType.EntityDefinition, out usageType))
                {
                    var entityDefinitionUsageLocation = new EntityDefinitionUsageLocation(modelDefinition);
                    foundUsages.Add(new EntityUsage(modelDefinition, entityDefinitionUsageLocation, usageType));
                }

                // iterate child and simple properties
                foreach (var simpleProperty in modelDefinition.Properties.SimpleProperties)
                {
                    UsageType propertyUsageType;
                    IEntityDefinition foundEntityDefinition;
                    // This overload also returns the entity definition it found in the data type.
                    // That definition, not the one being scanned, is recorded as the used entity.
                    if (this.entityUsageSearchCriterion.IsMatch(simpleProperty.DataType, out propertyUsageType, out foundEntityDefinition))
                    {
                        var parameterUsageFinder = new PropertyUsageLocation(simpleProperty);
                        foundUsages.Add(new EntityUsage(foundEntityDefinition, parameterUsageFinder, propertyUsageType));
                    }

                    // This check does not depend on the one above, so a single property can yield
                    // two usages: one for its data type and one Reference usage from
                    // tryMatchingNamespace.
                    if (usageType.HasFlag(UsageType.Descendant))
                    {
                        tryMatchingNamespace(simpleProperty, foundUsages);
                    }
                }

                foreach (var childEntityProperty in modelDefinition.Properties.ChildEntityProperties)
                {
                    UsageType childUsageType;
                    // Child definitions are matched with UsageLocationType.Unknown, and a hit is
                    // located on the property through PropertyUsageLocation.
                    if (entityUsageSearchCriterion.IsMatch(childEntityProperty.ChildEntityDefinition, UsageLocationType.Unknown, out childUsageType))
                    {
                        var parameterUsageFinder = new PropertyUsageLocation(childEntityProperty);
                        foundUsages.Add(new EntityUsage(childEntityProperty.ChildEntityDefinition, parameterUsageFinder, childUsageType));
                    }

                    if (usageType.HasFlag(UsageType.Descendant))
                    {
                        tryMatchingNamespace(childEntityProperty, foundUsages);
                    }
                }

                return foundUsages;
            }
            catch (Exception e)
            {
                // Logs the searched entity and the scanned definition, then rethrows with the
                // original stack trace.
                ExceptionLogger.LogException(e, "finding entity usages of [{0}] in [{1}]", entityUsageSearchCriterion.EntityToFind, modelDefinition);
                throw;
            }
        }

        // ReSharper disable once RedundantNameQualifier
        private void tryMatchingNamespace(EntityDefinitionProperty property, System.Collections.Generic.List<IFoundUsage> foundUsages)
        {
            // Walks up to the property's root and compares that root's owner with the searched
            // entity using object.Equals; on a match the searched entity itself is recorded as a
            // Reference usage at this property.
            if (Equals(property.FindRootProperty().Owner, entityUsageSearchCriterion.EntityToFind))
            {
                var parameterUsageFinder = new PropertyUsageLocation(property);
                foundUsages.Add(new EntityUsage(entityUsageSearchCriterion.EntityToFind, parameterUsageFinder, UsageType.Reference));
            }
        }
    }
}
