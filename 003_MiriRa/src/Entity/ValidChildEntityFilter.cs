/*
 * Collection filter that decides which entities may be added as children of a given parent entity.
 * The constructor asks EntityDefinitionService for the descendants of the parent's inheritance
 * root. CanInclude then rejects an entity that already has a parent, or whose Id matches one of
 * those descendants.
 */
namespace MiriRa.Entity {
    using Renravel.Common;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using BoundedContext;
    using Renravel.Common.Collection;
    using Renravel.Common.Utility;
    using MiriRa.Common;

    public class ValidChildEntityFilter : ICollectionFilter<IEntityDefinition> {
        private readonly IEnumerable<IEntityDefinition> inheritingDescendants;

        private readonly IOperatingContext operatingContext;

        private readonly IEntityDefinition parentEntityDefinition;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValidChildEntityFilter(IEntityDefinition parentEntityDefinition, IOperatingContext operatingContext) {
            this.operatingContext = operatingContext;
            this.parentEntityDefinition = parentEntityDefinition;

            // The third argument, true, is passed to FindDescendants. Each CanInclude call
            // enumerates the result again through Any.
            inheritingDescendants = EntityDefinitionService.Current.FindDescendants(this.parentEntityDefinition.InheritanceRoot, this.operatingContext, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IEntityDefinition entity) {
            try {
                // An entity that already has a parent is excluded, whichever entity that parent
                // is.
                var isAlreadyChild = EntityDefinitionService.Current.FindParent(entity, operatingContext) != null;
                // Descendants are matched by Id rather than by object reference.
                var isInheritingDescendant = inheritingDescendants.Any(descendant => descendant.Id == entity.Id);

                return !isAlreadyChild && !isInheritingDescendant;
            } catch (System.Exception exception) {
                ExceptionLogger.LogException(exception, "determining whether we can include the entity [{0}] as a child", entity);
                throw;
            }
        }
    }
}
