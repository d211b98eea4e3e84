/*
 * Finds, within one entity definition, the properties that a member-usage criterion reports as
 * descendant usages, and returns them as EntityMemberUsage objects. The criterion is fixed at
 * construction. FindUsages looks up the entity's type definition by Id, tests each property
 * against the criterion, and collects one usage per accepted property, each located at that
 * property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class EntityDefinitionMemberUsageFinder : ModelDefinitionUsageFinder<IEntityDefinition>
    {
        private readonly MemberUsageSearchCriterion _memberUsageSearchCriterion;

        [DebuggerNonUserCode]
        public EntityDefinitionMemberUsageFinder(MemberUsageSearchCriterion memberUsageSearchCriterion)
        {
            _memberUsageSearchCriterion = memberUsageSearchCriterion;
        }

        [DebuggerNonUserCode]
        public override IList<IFoundUsage> FindUsages(IEntityDefinition modelDefinition)
        {
            try
            {
                var results = new List<IFoundUsage>();
                // This is resolved once per call, and all properties are tested against this same
                // type definition.
                var typeDefinition = TypeDefinitionService.Current.FindById(modelDefinition.Id);
                foreach (var entityDefinitionProperty in modelDefinition.Properties)
                {
                    UsageType usageType;
                    var match = _memberUsageSearchCriterion.IsMatch(typeDefinition, entityDefinitionProperty.Id, out usageType);
                    // Only matches whose usage type includes the Descendant flag are kept.
                    if (match && (usageType.HasFlag(UsageType.Descendant)))
                    {
                        var usageLocation = new PropertyUsageLocation(entityDefinitionProperty);
                        var externalReferenceMemberUsage = new EntityMemberUsage(modelDefinition, usageLocation, usageType);
                        // This lookup is independent of the current property. When the entity
                        // declares a non-overridden property with the criterion's member name, all
                        // usages from this call become passive; with no such property, none are.
                        var definedProperty = modelDefinition.Properties.FirstOrDefault(o => o.Name == _memberUsageSearchCriterion.MemberName);
                        if (definedProperty != null && !definedProperty.IsOverridden)
                        {
                            externalReferenceMemberUsage.IsPassive = true;
                        }
                        results.Add(externalReferenceMemberUsage);
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                // The log entry carries the criterion and the entity for context, and the bare
                // throw then rethrows with the original stack trace.
                ExceptionLogger.LogException(ex, "finding usages of member [{0}] in [{1}]", _memberUsageSearchCriterion, modelDefinition);
                throw;
            }
        }
    }
}
