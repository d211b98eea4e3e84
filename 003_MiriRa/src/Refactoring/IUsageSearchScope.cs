/*
 * Declares a scope test at two levels, model definitions and their resources, each as a
 * single-item InScope check and as a filter over a sequence.
 */
using System.Collections.Generic;
using MiriRa.Common;

namespace MiriRa.Refactoring
{
    public interface IUsageSearchScope
    {
        IEnumerable<IModelDefinition> FilterModelsForInclusion(IEnumerable<IModelDefinition> allModelDefinitions);

        IEnumerable<IModelDefinitionResource> FilterModelResourcesForInclusion(
            IEnumerable<IModelDefinitionResource> allModelDefinitionResources);

        bool InScope(IModelDefinition modelDefinition);
        bool InScope(IModelDefinitionResource modelDefinitionResource);
    }
}
