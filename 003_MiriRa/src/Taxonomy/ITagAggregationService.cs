/*
 * Declares tag lookups over model definitions: by tag, orphaned tags, tags by model type, tags by
 * prefix and category tags. It also declares creating a category and unregistering all. Most
 * lookups are scoped by an operating context.
 */
using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.Taxonomy
{
    public interface ITagAggregationService
    {
        void CreateCategory(string categoryName);
        IEnumerable<IModelDefinition> FindModelsWithTag(Tag tag);
        IEnumerable<Tag> FindOrphanedTags(IOperatingContext operatingContext);
        /// <summary>
        /// The nullable TagType admits null, alongside the overload that takes no type at all.
        /// </summary>
        IEnumerable<Tag> FindOrphanedTags(TagType? tagType, IOperatingContext operatingContext);

        IEnumerable<Tag> FindTagsForModelsOfType<TModelType>(TagType? tagType, IOperatingContext operatingContext)
            where TModelType : IModelDefinition;

        IEnumerable<Tag> FindTagsForModelsOfType<TModelType>(IOperatingContext operatingContext)
            where TModelType : IModelDefinition;

        IEnumerable<Tag> FindTagsStartingWith(string partialText, IOperatingContext operatingContext);
        IEnumerable<Tag> RetrieveCategoryTags(IOperatingContext operatingContext);
        void UnregisterAll();
    }
}
