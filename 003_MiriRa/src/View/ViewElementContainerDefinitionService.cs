/*
 * Gathers data from a set of view element container definitions: their referenced resources,
 * translation keys, referenced view elements and per-definition element pack dependencies. It also
 * provides display-name text search. The overloads that take only an operating context fetch
 * definitions through RetrieveDefinitions from the base class, then work on that sequence.
 * Translation key collection runs the per-definition step through ForEachParallel, and all
 * callbacks share one concurrent bag of keys and one concurrent cache of field editor mappers.
 * Every public method logs a failure with a context message and rethrows it.
 */
using Renravel.Common.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.View
{
    /// <summary>
    /// Derived classes fix the definition type and can override CollectTranslationKeys to add
    /// further key sources.
    /// </summary>
    public abstract class ViewElementContainerDefinitionService<TModelDefinition> : PropertiesProviderModelDefinitionServiceBase<TModelDefinition>, IViewElementContainerService<TModelDefinition>
        where TModelDefinition : class, IViewElementContainerDefinition
    {
        /// <summary>
        /// Resolved through the service locator each time it is read; this class keeps no reference
        /// of its own.
        /// </summary>
        private IViewFieldEditorPropertyMapperFactory ViewFieldEditorPropertyMapperFactory => ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>();

        public ViewElementResourceReferenceCollection RetrieveAllReferencedResources(IEnumerable<TModelDefinition> viewElementContainerDefinitions)
        {
            try
            {
                var allReferencedResources = new ViewElementResourceReferenceCollection();

                // Flattens the resource references of every definition into one collection in
                // input order; an empty input gives an empty collection.
                foreach (var viewElementContainerDefinition in viewElementContainerDefinitions)
                {
                    foreach (var viewElementResourceReference in viewElementContainerDefinition.ResourceReferences)
                    {
                        allReferencedResources.Add(viewElementResourceReference);
                    }
                }

                return allReferencedResources;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving all referenced resources");

                // A bare throw rethrows the same exception with its original stack trace once it
                // has been logged.
                throw;
            }
        }
        
        public IList<string> FindAggregateTranslationKeys(IOperatingContext operatingContext)
        {
            try
            {
                // Resolves the definitions for the operating context, then defers to the overload
                // that takes them explicitly.
                var viewElementContainerDefinitions = this.RetrieveDefinitions(operatingContext);

                return this.FindAggregateTranslationKeys(viewElementContainerDefinitions, operatingContext);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving the aggregate translation keys");

                throw;
            }
        }

        public IList<string> FindAggregateTranslationKeys(IEnumerable<TModelDefinition> viewElementContainerDefinitions, IOperatingContext operatingContext)
        {
            try
            {
                // Both collections are created per call and shared by all parallel callbacks, so a
                // mapper for an editor type is reused across definitions within one run but not
                // between runs.
                var fieldEditorCache = new ConcurrentDictionary<string, IViewFieldEditorPropertyMapper>();
                var translationKeys = new ConcurrentBag<string>();

                viewElementContainerDefinitions.ForEachParallel(viewDefinition => this.CollectTranslationKeys(viewDefinition, translationKeys, fieldEditorCache, operatingContext));

                // The bag keeps duplicates and has no order, so Distinct collapses keys found more
                // than once: if two definitions both yield "Title", the list holds it once. The
                // order of the result is not defined.
                return translationKeys.Distinct().ToList();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving the aggregate translation keys");

                throw;
            }
        }
        
        public IList<IViewElementDefinition> FindReferencedViewElements(IOperatingContext operatingContext)
        {
            try
            {
                // A concurrent bag is used because the callbacks below add to it from
                // ForEachParallel.
                var referencedViewElementDefinitions = new ConcurrentBag<IViewElementDefinition>();

                var viewElementContainerDefinitions = this.RetrieveDefinitions(operatingContext);

                viewElementContainerDefinitions.ForEachParallel(viewElementContainerDefinition =>
                {
                    // get direct dependencies
                    foreach (var viewElementDefinition in viewElementContainerDefinition.RetrieveViewElementDependencies())
                    {
                        referencedViewElementDefinitions.Add(viewElementDefinition);
                    }
                });
                
                // Distinct relies on the elements' equality, so a view element that several
                // containers depend on appears once.
                return referencedViewElementDefinitions.Distinct().ToList();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving referenced view elements");

                throw;
            }
        }

        public IDictionary<TModelDefinition, HashSet<IViewElementPackDefinition>> FindViewElementPackDependencies(IOperatingContext operatingContext)
        {
            try
            {
                var modelDefinitions = this.RetrieveDefinitions(operatingContext);
                
                return CollectDependencies(modelDefinitions);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "evaluating view element pack dependencies");

                throw;
            }
        }

        protected override IEnumerable<TModelDefinition> FindPartialNameMatches(string partialTextSearch, IOperatingContext operatingContext)
        {
            // special handling for multiple word searches
            if (partialTextSearch.Contains(" "))
            {
                // A space marks a multi-word query, and each space gets a wildcard on the word
                // before it: "order line" becomes "order* line" before it is matched against
                // DisplayName.
                return TextSearchUtil.FindPartialMatches(this.RetrieveDefinitions(operatingContext), modelDefinition => modelDefinition.DisplayName, partialTextSearch.Replace(" ", "* "));
            }

            // Queries without spaces are passed on unchanged.
            return TextSearchUtil.FindMultiWordPartialMatches(this.RetrieveDefinitions(operatingContext), modelDefinition => modelDefinition.DisplayName, partialTextSearch);
        }

        /// <summary>
        /// Adds the local keys of each dependent view element, then the process keys for the
        /// operating context. It runs once per definition inside the parallel loop, so overrides
        /// should touch the shared bag and cache only through their thread-safe operations.
        /// </summary>
        protected virtual void CollectTranslationKeys(TModelDefinition viewElementPackDefinition, ConcurrentBag<string> translationKeys, ConcurrentDictionary<string, IViewFieldEditorPropertyMapper> fieldEditorCache, IOperatingContext operatingContext)
        {
            this.ExtractViewElementTranslationKeys(viewElementPackDefinition, translationKeys);

            this.ExtractProcessTranslationKeys(viewElementPackDefinition, translationKeys, operatingContext);
        }
        
        protected void ExtractViewElementTranslationKeys(TModelDefinition viewDefinition, ConcurrentBag<string> translationKeys)
        {
            foreach (var viewElementDefinition in viewDefinition.RetrieveViewElementDependencies())
            {
                // Only the Key of each local translation entry is collected.
                if (viewElementDefinition.LocalTranslationKeys.IsNotEmpty())
                {
                    foreach (var translationKey in viewElementDefinition.LocalTranslationKeys)
                    {
                        translationKeys.Add(translationKey.Key);
                    }
                }
            }
        }

        /// <summary>
        /// For each localizable display field, looks up which properties its editor type marks as
        /// localizable. It then adds the string form of every non-null value of those properties as
        /// a translation key.
        /// </summary>
        protected void ExtractTranslationKeys(IViewElementFieldValueProvider fieldValueProvider, ConcurrentBag<string> translationKeys, ConcurrentDictionary<string, IViewFieldEditorPropertyMapper> fieldEditorCache)
        {
            foreach (var displayField in fieldValueProvider.DisplayFieldDetails)
            {
                if (!displayField.IsLocalizable)
                {
                    continue;
                }

                var fieldValues = fieldValueProvider.DisplayFieldValues[displayField.FieldName];

                // A field with no values or no editor type has nothing to map, so it is skipped.
                if (fieldValues.Count == 0 || displayField.EditorType.IsEmpty())
                {
                    continue;
                }

                // When no mapper is cached for the editor type, the factory is called with the
                // editor type string, and the result serves all later fields of that type.
                var fieldEditor = fieldEditorCache.GetOrAdd(displayField.EditorType, this.ViewFieldEditorPropertyMapperFactory.Create);

                var localizableFieldValues = fieldEditor.LocalizableProperties;

                if (localizableFieldValues == null)
                {
                    continue;
                }
                
                foreach (var localizableFieldValue in localizableFieldValues)
                {
                    // The field's values are indexed by the name of the localizable property.
                    var fieldValue = fieldValues[localizableFieldValue];

                    if (fieldValue == null)
                    {
                        continue;
                    }

                    // The key is the value's string form, so a non-string value becomes whatever
                    // Convert.ToString returns for it.
                    var translationKey = Convert.ToString(fieldValue);

                    translationKeys.Add(translationKey);
                }
            }
        }
        
        /// <summary>
        /// Builds a map from each definition to the set of element packs it depends on, filling it
        /// through ForEachParallel.
        /// </summary>
        protected IDictionary<TModelDefinition, HashSet<IViewElementPackDefinition>> CollectDependencies(IEnumerable<TModelDefinition> modelDefinitions)
        {
            var elementPackDependencies = new ConcurrentDictionary<TModelDefinition, HashSet<IViewElementPackDefinition>>();

            modelDefinitions.ForEachParallel(modelDefinition => this.CollectDependencies(modelDefinition, elementPackDependencies));
            
            return elementPackDependencies;
        }

        /// <summary>
        /// Returns the set already stored for a definition. Otherwise it creates a set, registers
        /// it in the shared map, then fills it with the definition's direct pack dependencies.
        /// Nothing here follows the dependencies of those packs.
        /// </summary>
        protected HashSet<IViewElementPackDefinition> CollectDependencies(TModelDefinition modelDefinition, ConcurrentDictionary<TModelDefinition, HashSet<IViewElementPackDefinition>> elementPackDependencies)
        {
            if (!elementPackDependencies.TryGetValue(modelDefinition, out var result))
            {
                result = new HashSet<IViewElementPackDefinition>();

                elementPackDependencies.TryAdd(modelDefinition, result);
                
                // add all the referenced element packs
                result.AddRange(modelDefinition.RetrieveViewElementPackDependencies());
            }
            
            return result;
        }
    }
}
