/*
 * Finds usages tied to a parent through a named child entity property. It looks up the child
 * property by name on the source type's model definition and resolves that child's entity
 * definition by Id. It then asks the usage finder for member usages of the child entity under the
 * source type's name. The result is an empty list when the model definition provides no properties
 * or no child property matches. Any exception is logged with the member name and type, then
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public static class ParentReferenceUsageFinderHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IList<IFoundUsage> FindParentReferenceUsages(
            [NotNull] ITypeDefinition sourceType,
            [NotNull] string memberName,
            IList<IModelDefinition> openModelDefinitions,
            IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                // The member name is checked before the source type, so a call with both arguments
                // invalid reports the member name first.
                Guard.EmptyArgument(memberName, nameof(memberName));
                Guard.NullArgument(sourceType, nameof(sourceType));

                // Starting with an empty list means every path that finds nothing returns an empty
                // list rather than null.
                IList<IFoundUsage> results = new List<IFoundUsage>();
                if (sourceType.InnerTypeDefinition.ModelDefinition is IPropertiesProviderModelDefinition modelDefinition)
                {
                    // Names are compared with Equals, which for strings is an exact,
                    // case-sensitive match; if two child properties share a name, the first one
                    // listed wins.
                    var foundChildProperty = modelDefinition
                        .Properties.ChildEntityProperties.FirstOrDefault(
                            childProperty => Equals(childProperty.Name, memberName)
                        );
                    if (foundChildProperty != null)
                    {
                        // The child entity is looked up again by its Id through
                        // TypeDefinitionService instead of using the property's own reference.
                        var childEntityDefinition = TypeDefinitionService.Current
                            .FindById(foundChildProperty.ChildEntityDefinition.Id);
                        // The criterion pairs the child entity definition with the source type's
                        // name. The cast throws if sourceType is not an INamespaceProvider, and
                        // that exception goes through the logging catch below.
                        results = UsageFinderService.Current.FindMemberUsages(
                            new MemberUsageSearchCriterion(childEntityDefinition, ((INamespaceProvider) sourceType).Name, operatingContext),
                            openModelDefinitions,
                            operatingContext,
                            refactoringSession);
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding parent reference usages for [{0}] on [{1}]", memberName, sourceType);
                throw;
            }
        }
    }
}
