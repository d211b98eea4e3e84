using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.ExternalService;
using MiriRa.QueryService;
using MiriRa.View;
using MiriRa.WebService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Taxonomy
{
   [Singleton]
    public class TagAggregationService : ITagAggregationService
    {
        #region Fields

        /// <summary>
        /// The set of tags that are not associated with a model
        /// </summary>
        private readonly HashSet<Tag> EmptyCategories;

        /// <summary>
        /// The models that have been registered to their tags
        /// </summary>
        private readonly Dictionary<IModelDefinition, HashSet<Tag>> ModelToTag;

        /// <summary>
        /// The timestamps for the last update per model type
        /// </summary>
        private readonly Dictionary<ModelType, long> Timestamps;

        /// <summary>
        /// The tags that are associated with a model
        /// </summary>
        private readonly Dictionary<Tag, HashSet<IModelDefinition>> TagToModel;

        /// <summary>
        /// The operating context scope for cached data
        /// </summary>
        private IOperatingContext currentScope;

        /// <summary>
        /// Cache of the active tags for the current operating context
        /// </summary>
        private HashSet<Tag> taxonomy;

        #endregion

        #region Properties

        /// <summary>
        /// This resolves the registered singleton through the service factory, which may not be
        /// this concrete type.
        /// </summary>
        public static ITagAggregationService Current => ServiceFactory.Current.GetSingleton<ITagAggregationService>();

        #endregion

        #region Constructors

        /// <summary>
        /// Construct
        /// </summary>
        public TagAggregationService()
        {
            // A model type is absent here until its first load. HandleProjectLoaded relies on this
            // to tell which types to reset.
            Timestamps = new Dictionary<ModelType, long>();
            EmptyCategories = new HashSet<Tag>();
            // The cache starts empty rather than null. It is replaced as soon as any service
            // triggers an update.
            taxonomy = new HashSet<Tag>();

            TagToModel = new Dictionary<Tag, HashSet<IModelDefinition>>();
            ModelToTag = new Dictionary<IModelDefinition, HashSet<Tag>>();
            // The subscription lives as long as this singleton and resets state on every project
            // load.
            CompositeEventBase<ProjectLoadedEvent, ProjectLoadedEventData>.SubscribeUsing(HandleProjectLoaded);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create an empty category
        /// </summary>
        /// <param name="categoryName">
        /// The category Name
        /// </param>
        public void CreateCategory(string categoryName)
        {
            try
            {
                // Add the category to the empty categories set
                EmptyCategories.Add(new Tag(categoryName, TagType.Category));

                // Clear the current taxonomy cache to force a rebuild when next accessed
                taxonomy = null;
            }
            catch (Exception e)
            {
                // The exception is logged with the category name and then rethrown unchanged, so
                // callers still see the failure.
                ExceptionLogger.LogException(
                   e,
                   "creating category [{0}]",
                   categoryName);

                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Find all tags that start with the provided text
        /// </summary>
        /// <param name="partialText">
        /// The partial Text.
        /// </param>
        /// <param name="operatingContext">
        /// The operating context
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{Tag}"/>.
        /// </returns>
        public IEnumerable<Tag> FindTagsStartingWith(string partialText, IOperatingContext operatingContext)
        {
            try
            {
                // The prefix test ignores case but the exclusion compares with ordinal equality.
                // For "Ord" the tag "Ord" is excluded while "ord" is kept.
                return RetrieveTags(operatingContext).Where(
                    tag => tag.TagName.StartsWith(partialText, StringComparison.InvariantCultureIgnoreCase)

                           // Ignore exact matches
                           && tag.TagName != partialText);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(
                   e,
                   "finding tags starting with [{0}]",
                   partialText);

                throw;
            }
        }

        /// <summary>
        /// Lookups up models that are tagged with the provided tag
        /// </summary>
        /// <param name="tag">
        /// The tag.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{IModelDefinition}"/>.
        /// </returns>
        public IEnumerable<IModelDefinition> FindModelsWithTag(Tag tag)
        {
            try
            {
                // The returned set is the live index entry, not a copy, so it reflects later
                // registrations and removals and should not be modified by callers.
                return TagToModel.TryGetValue(tag, out var modelsWithTag) ? modelsWithTag : Enumerable.Empty<IModelDefinition>();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(
                   e,
                   "finding models with the tag [{0}]",
                   tag);

                throw;
            }
        }

        /// <summary>
        /// Unregister all tags found on all the models in the system
        /// </summary>
        public void UnregisterAll()
        {
            try
            {
                // The timestamps and the cached taxonomy are kept. A later query therefore
                // rebuilds only the model types whose service timestamp has moved on, unless the
                // context changes.
                EmptyCategories.Clear();
                ModelToTag.Clear();
                TagToModel.Clear();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "unregistering all tags");

                throw;
            }
        }

        /// <summary>
        /// Retrieve all category tags
        /// </summary>
        /// <param name="operatingContext">
        /// The operating Context.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{Tag}"/>.
        /// </returns>
        public IEnumerable<Tag> RetrieveCategoryTags(IOperatingContext operatingContext)
        {
            try
            {
                // This is filtered lazily from the cached set, so enumerating it after the cache
                // is rebuilt still reads the older set.
                return RetrieveTags(operatingContext).Where(tag => tag.TagType == TagType.Category);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving category tags");

                throw;
            }
        }

        /// <summary>
        /// Finds tags for models of the specified type
        /// </summary>
        /// <param name="operatingContext">
        /// The operating context
        /// </param>
        /// <typeparam name="TModelType">
        /// The model type
        /// </typeparam>
        /// <returns>
        /// A list of tags that match the search criteria </returns>
        public IEnumerable<Tag> FindTagsForModelsOfType<TModelType>(IOperatingContext operatingContext)
           where TModelType : IModelDefinition
        {
            try
            {
                // A null tag type means no filter on the type of the tag.
                return FindTagsForModelsOfType<TModelType>(null, operatingContext);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding tags for models of type " + typeof(TModelType));

                throw;
            }
        }

        /// <summary>
        /// Finds tags for models of the specified type that have the given tag type
        /// </summary>
        /// <param name="tagType">
        /// The tag type for which to search
        /// </param>
        /// <param name="operatingContext">
        /// The operating context
        /// </param>
        /// <typeparam name="TModelType">
        /// The model type
        /// </typeparam>
        /// <returns>
        /// A list of tags that match the search criteria </returns>
        public IEnumerable<Tag> FindTagsForModelsOfType<TModelType>(TagType? tagType, IOperatingContext operatingContext)
           where TModelType : IModelDefinition
        {
            try
            {
                EnsureTagsInitialized(operatingContext);

                if (tagType.HasValue)
                {
                    // Models are filtered by the context's IsInContext check, so the result can be
                    // narrower than RetrieveTags for the same context. Distinct removes a tag
                    // shared by several models.
                    return ModelToTag.Where(entry => entry.Key is TModelType).Where(
                           entry => entry.Key.IsInContext(operatingContext)).SelectMany(
                          entry => entry.Value.Where(tag => tag.TagType == tagType)).Distinct();
                }

                // With no tag type, every tag on every matching model in the context is returned
                // once.
                return ModelToTag.Where(entry => entry.Key is TModelType).Where(
                       entry => entry.Key.IsInContext(operatingContext)).SelectMany(entry => entry.Value).Distinct();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding tags for models of type " + typeof(TModelType));

                throw;
            }
        }

        /// <summary>
        /// Find the orphaned tags
        /// </summary>
        /// <param name="operatingContext">
        /// The operating context.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{Tag}"/>.
        /// </returns>
        public IEnumerable<Tag> FindOrphanedTags(IOperatingContext operatingContext)
        {
            try
            {
                // A null tag type means orphans of every tag type are returned.
                return FindOrphanedTags(null, operatingContext);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding orphaned tags");

                throw;
            }
        }

        /// <summary>
        /// Find the orphaned tags
        /// </summary>
        /// <param name="tagType">
        /// An optional tag type filter.
        /// </param>
        /// <param name="operatingContext">
        /// The operating context.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{Tag}"/>.
        /// </returns>
        public IEnumerable<Tag> FindOrphanedTags(TagType? tagType, IOperatingContext operatingContext)
        {
            try
            {
                // A tag stays a key in TagToModel after its last model is unregistered, leaving an
                // empty set behind, so both a missing key and an empty set count as orphaned.
                // Empty categories never enter TagToModel and are therefore always reported.
                return
                   RetrieveTags(operatingContext).Where(
                      tag => (!tagType.HasValue || tag.TagType == tagType)
                             && (!TagToModel.ContainsKey(tag) || !TagToModel[tag].Any()));
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving empty category tags");

                throw;
            }
        }

        /// <summary>
        /// Retrieve the list of tags available across the models
        /// </summary>
        /// <param name="operatingContext">
        /// The operating context
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{Tag}"/>.
        /// </returns>
        public IEnumerable<Tag> RetrieveTags(IOperatingContext operatingContext)
        {
            try
            {
                EnsureTagsInitialized(operatingContext);

                // EnsureTagsInitialized must run first because any rebuilt service sets taxonomy
                // to null, which makes this line rebuild the cache. Keys left with empty model
                // sets still appear here as tags.
                return taxonomy ??
                       (taxonomy = new HashSet<Tag>(TagToModel.Keys.Union(EmptyCategories)));
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving available tags");

                throw;
            }
        }

        /// <summary>
        /// Ensure the tags are initialized
        /// </summary>
        /// <param name="operatingContext">
        /// The operating context
        /// </param>
        private void EnsureTagsInitialized(IOperatingContext operatingContext)
        {
            // Determine if the operating context for which the data was cached has changed
            var operatingContextChanged = !Equals(currentScope, operatingContext);

            // Remember the current operating context
            currentScope = operatingContext;

            // Load all entity tags
            UpdateTagsForModelType<IEntityDefinition>(operatingContext, ModelType.Entity, operatingContextChanged);

            // Load all view tags
            UpdateTagsForModelType<IViewDefinition>(operatingContext, ModelType.View, operatingContextChanged);

            // Load all view element pack tags
            UpdateTagsForModelType<IViewElementPackDefinition>(
               operatingContext,
               ModelType.ViewElementPack,
               operatingContextChanged);

            // Load all query service tags
            UpdateTagsForModelType<IQueryServiceDefinition>(
               operatingContext,
               ModelType.QueryService,
               operatingContextChanged);

            // Load all external reference tags
            UpdateTagsForModelType<IExternalReferenceDefinition>(
               operatingContext,
               ModelType.ExternalReference,
               operatingContextChanged);

            // Load all REST service tags
            UpdateTagsForModelType<IRestServiceReferenceDefinition>(
               operatingContext,
               ModelType.RestServiceReference,
               operatingContextChanged);

            // Load all SOAP service tags
            UpdateTagsForModelType<ISoapServiceReferenceDefinition>(
               operatingContext,
               ModelType.SoapServiceReference,
               operatingContextChanged);

            // Load all GRPC service tags
            UpdateTagsForModelType<IGrpcServiceReferenceDefinition>(
               operatingContext,
               ModelType.GrpcServiceReference,
               operatingContextChanged);

            // Load all data transfer tags
            UpdateTagsForModelType<IDataTransferDefinition>(
                operatingContext,
                ModelType.DataTransferObject,
                operatingContextChanged);
        }

        /// <summary>
        /// Update the model tags for the provided model type
        /// </summary>
        /// <param name="operatingContext">
        /// The operating Context.
        /// </param>
        /// <param name="modelType">
        /// The m Type.
        /// </param>
        /// <param name="operatingContextChanged">
        /// Determines if the operating context has changed since the last update
        /// </param>
        /// <typeparam name="TModelDefinition">
        /// The model type
        /// </typeparam>
        private void UpdateTagsForModelType<TModelDefinition>(
            IOperatingContext operatingContext,
            ModelType modelType,
            bool operatingContextChanged)
           where TModelDefinition : class, IModelDefinition
        {
            // Iterate over the services
            ModelDefinitionServicesUtil.ForModelType(
                modelType,
                service =>
                {
                    // Retrieve the known timestamp for the current model type
                    Timestamps.TryGetValue(modelType, out var timestamp);

                    // Determine if the service should be updated
                    if (operatingContextChanged || service.LastUpdateTimestamp > timestamp)
                    {
                        // Remove all registered models of the provided type from the model to tag table 
                        RemoveModelsFromModelToTag<TModelDefinition>();

                        // Query all models provided by the service
                        foreach (var modelDefinition in service.RetrieveDefinitions(operatingContext))
                        {
                            // Trap empty tags
                            if (modelDefinition.Tags is null) continue;

                            // Iterate model tags
                            foreach (var modelTag in modelDefinition.Tags)
                            {
                                // A tag that is already present is a no-op for both sets, so
                                // repeated tags on one model are harmless.
                                RegisterTag(modelDefinition, modelTag);
                            }
                        }

                        // Update the update timestamp
                        Timestamps[modelType] = service.LastUpdateTimestamp;

                        // Reset the taxonomy
                        taxonomy = null;
                    }
                });
        }

        /// <summary>
        /// Registers the tag.
        /// </summary>
        /// <param name="modelDefinition">
        /// The model definition.
        /// </param>
        /// <param name="assetTag">
        /// The modelTag.
        /// </param>
        private void RegisterTag(IModelDefinition modelDefinition, Tag assetTag)
        {
            // This throws when the state check fails, and that aborts the whole update for this
            // model type.
            Guard.State(modelDefinition.IsClone, $"Cannot apply a tag to a cloned model {modelDefinition}");

            // Lookup or create the model set for the provided tag
            if (!TagToModel.TryGetValue(assetTag, out var modelSet))
            {
                // A new set is created only the first time a tag is seen, and it is kept even
                // after it becomes empty.
                modelSet = new HashSet<IModelDefinition>();
                TagToModel[assetTag] = modelSet;
            }

            // Lookup or create the tag set for the provided model
            if (!ModelToTag.TryGetValue(modelDefinition, out var tagSet))
            {
                // Each model gets its own tag set. UnregisterModel reads that set to find which
                // TagToModel entries to clean.
                tagSet = new HashSet<Tag>();
                ModelToTag[modelDefinition] = tagSet;
            }

            // Associate the tag with the asset
            modelSet.Add(modelDefinition);

            // Associate the tag with the asset
            tagSet.Add(assetTag);
        }

        /// <summary>
        /// Removes the models from model to tag table of the provided type.
        /// </summary>
        /// <typeparam name="TModelDefinition">
        /// The model definition type
        /// </typeparam>
        private void RemoveModelsFromModelToTag<TModelDefinition>() where TModelDefinition : IModelDefinition
        {
            // Convert the key set to a list to avoid mutation while iterating exceptions
            var modelTypeDefinitions = ModelToTag.Keys.OfType<TModelDefinition>().ToList();

            // Remove all registered models of the provided type from the model to tag table
            foreach (var modelDefinition in modelTypeDefinitions)
            {
                // UnregisterModel indexes both dictionaries directly, so every model in ModelToTag
                // must have a matching entry under each of its tags in TagToModel. RegisterTag
                // keeps this true by always writing both sides together.
                UnregisterModel(modelDefinition);
            }
        }

        /// <summary>
        /// Unregister the provided model definition
        /// </summary>
        /// <param name="modelDefinition">
        /// The model definition.
        /// </param>
        private void UnregisterModel(IModelDefinition modelDefinition)
        {
            // Look up the model from the ModelToTag dictionary 
            var tags = ModelToTag[modelDefinition];

            // Remove the model from the ModelToTag dictionary
            ModelToTag.Remove(modelDefinition);

            // Iterate the model's tags
            foreach (var tag in tags)
            {
                // Remove the model from the TagToModel dictionary
                TagToModel[tag].Remove(modelDefinition);
            }
        }

        /// <summary>
        /// Project loaded event handler
        /// </summary>
        /// <param name="data">The data. </param>
        private void HandleProjectLoaded(ProjectLoadedEventData data)
        {
            // Reset the cached taxonomy
            taxonomy = new HashSet<Tag>();

            // Force a rebuild of the tags when next accessed because the project has changed
            foreach (var modelType in Enum.GetValues(typeof(ModelType)).Cast<ModelType>())
            {
                // Ignore non-project model types
                if (!Timestamps.ContainsKey(modelType))
                {
                    // Only types that have been loaded at least once are reset.
                    continue;
                }

                // A zero timestamp makes the next EnsureTagsInitialized rebuild this type for any
                // service whose LastUpdateTimestamp is above zero. Types never loaded have no
                // entry, and TryGetValue already yields zero for them.
                Timestamps[modelType] = 0;
            }
        }

        #endregion
    }
}
