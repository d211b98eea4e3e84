/*
 * Keeps the project's view definitions. It deserializes them from data carriers into the shared
 * ModelDefinitions store, serializes them back when persisting, and answers queries about which
 * views are marked as default. It also creates placeholder definitions for view IDs that cannot be
 * found, caching each one by ID in a concurrent dictionary and numbering them with a counter
 * guarded by a lock. The placeholders and the counter are dropped when all definitions are removed
 * and when a project load begins, through the event subscribed in the constructor. Translation key
 * collection adds the view's own keys, its regions and each region's diagram nodes to the base
 * collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.Events;
using MiriRa.Project;

namespace MiriRa.View
{
    [Singleton]
    public class ViewDefinitionService : ViewElementContainerDefinitionService<IViewDefinition>, IViewDefinitionService
    {
        #region Private Fields
        /// <summary>
        /// Guards m_MissingViewCount so that increments and resets from different threads cannot
        /// interleave.
        /// </summary>
        private readonly object m_Lock = new object();
        /// <summary>
        /// Holds only the placeholder definitions made by CreateMissingView, keyed by the missing
        /// ID; loaded views are kept in ModelDefinitions instead.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, IViewDefinition> m_ViewCollection;
        private readonly IViewDefinitionXmlSerializer m_ViewDefinitionXmlSerializer;
        /// <summary>
        /// The sequence number for the next placeholder; it starts at 0 and goes back to 0 on every
        /// reset.
        /// </summary>
        private int m_MissingViewCount;
        #endregion

        /// <summary>
        ///     Contructor
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewDefinitionService(IViewDefinitionXmlSerializer viewDefinitionXmlSerializer)
        {
            m_ViewDefinitionXmlSerializer = viewDefinitionXmlSerializer;

            m_ViewCollection = new ConcurrentDictionary<Identifier, IViewDefinition>();
            // Subscribing here makes each project load clear the previous project's placeholders
            // before new definitions are loaded.
            ProjectLoadBeginEvent.SubscribeUsing(ResetOnProjectLoad);
        }

        #region Public Properties
        /// <summary>
        /// Resolves the shared instance through the service factory instead of keeping a static
        /// field in this class.
        /// </summary>
        public static IViewDefinitionService Current
        {
            [DebuggerStepThrough]
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ServiceFactory.Current.GetSingleton<IViewDefinitionService>(); }
        }

        public override ModelType ModelType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ModelType.View; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Creates a missing view definition.
        /// </summary>
        /// <param name="missingModelId">The missing model ID.</param>
        /// <param name="libraryDco">The library data carrier object.</param>
        /// <returns>A missing view definition.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IViewDefinition CreateMissingView(Identifier missingModelId, LibraryDco libraryDco)
        {
            try
            {
                // GetOrAdd caches by ID, so once a placeholder exists for an ID, later calls with
                // that ID return the same object instead of building and registering another.
                return m_ViewCollection.GetOrAdd(missingModelId, currentModelId =>
                {
                    // Each new placeholder gets the next counter value: the first one after a
                    // reset gets 0, the next gets 1, and so on.
                    var modelDef = new MissingViewDefinition(currentModelId, libraryDco, AssignMissingViewCount());

                    // Registers the placeholder under the current project's context, since this
                    // method takes no operating context of its own.
                    ModelDefinitions.Add(modelDef.Id, modelDef, ProjectDefinition.Current.Context);

                    // Placeholders are always left immutable; the check only skips setting a flag
                    // that is already true.
                    if (modelDef.IsImmutable != true)
                    {
                        modelDef.IsImmutable = true;
                    }

                    return modelDef;
                });
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating missing entity for ID [{0}]", missingModelId);
                throw;
            }
        }

        /// <summary>
        ///     Retrieves the default view.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The default view definition.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IViewDefinition RetrieveDefaultView(IOperatingContext operatingContext)
        {
            try
            {
                // Returns null when no view is marked default, and returns the first in
                // enumeration order when several are.
                return RetrieveDefinitions(operatingContext).FirstOrDefault(viewDefinition => viewDefinition.ViewDefinitionProperties.IsDefaultView);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving default view");
                throw;
            }
        }

        /// <summary>
        ///     Retrieves the count of default views.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>Count of default views.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int RetrieveDefaultViewCount(IOperatingContext operatingContext)
        {
            try
            {
                // The count lets callers tell apart the cases of no default view, one default view
                // and several default views.
                return RetrieveDefinitions(operatingContext).Count(viewDefinition => viewDefinition.ViewDefinitionProperties.IsDefaultView);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving default view count");
                throw;
            }
        }

        /// <summary>
        ///     Retrieves the default view name.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The default view name.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string RetrieveDefaultViewNames(IOperatingContext operatingContext)
        {
            try
            {
                // Appends ", " after each default view name, then trims the trailing separator.
                // For example, defaults "A" and "B" build "A, B, ", which becomes "A, B". With no
                // defaults the result is an empty string.
                return RetrieveDefinitions(operatingContext).Where(viewDefinition => viewDefinition.ViewDefinitionProperties.IsDefaultView).Select(viewDefinition => viewDefinition.Name).Aggregate(string.Empty, (seed, currentString) => seed + currentString + ", ").TrimEnd(',', ' ');
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving default view names");
                throw;
            }
        }

        /// <summary>
        ///     Handles removal of model definition references from persisted model data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveAllDefinitions()
        {
            try
            {
                // Placeholders are removed through RemoveDefinition and the counter is reset
                // before the base removes the remaining definitions.
                ClearAllDefintions();
                base.RemoveAllDefinitions();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all model definitions");
                throw;
            }
        }

        /// <summary>
        ///     Loads the view definitions from the specified data carriers.
        /// </summary>
        /// <param name="modelDefinitionDcos">The model definition data carriers to load.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
        {
            try
            {
                foreach (var modelDefinitionEntity in modelDefinitionDcos)
                {
                    // The deserializer may return null for an entry, and such entries are skipped
                    // without being logged.
                    var viewDefinition = m_ViewDefinitionXmlSerializer.Deserialize(modelDefinitionEntity.ModelDefinitionXml, modelDefinitionEntity.Library);

                    if (viewDefinition != null)
                    {
                        ModelDefinitions.Add(viewDefinition.Id, viewDefinition, operatingContext);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "loading view definitions");
                throw;
            }
        }

        /// <summary>
        ///     Persists the specified model definition.
        /// </summary>
        /// <param name="modelToPersist">The model as a domain entity.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Persist(IViewDefinition modelToPersist)
        {
            try
            {
                // Serializes the view to XML and hands it to the base Persist overload together
                // with the path taken from the view's persistence details.
                Persist(m_ViewDefinitionXmlSerializer.Serialize(modelToPersist), modelToPersist.PersistencePathDetails.GetPersistencePath());
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "persisting view [{0}]", modelToPersist);
                throw;
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        ///     Logs the operation of the identified change. The operation must be an identified change, a change in which there is
        ///     a rationale for the change.
        /// </summary>
        /// <param name="originalDefinition">A copy of the original model earlier than changedModel.</param>
        /// <param name="changedDefinition">The model after the identified change.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void LogChange(IViewDefinition originalDefinition, IViewDefinition changedDefinition, IOperatingContext operatingContext)
        {
            // Change history is recorded only for client projects; for any other project type the
            // change is not logged.
            if (ProjectDefinition.Current.ProjectType == ProjectType.Client)
            {
                ChangeHistoryService.Current.LogChange(originalDefinition, changedDefinition, operatingContext);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void CollectTranslationKeys(IViewDefinition viewElementPackDefinition, ConcurrentBag<string> translationKeys, ConcurrentDictionary<string, IViewFieldEditorPropertyMapper> fieldEditorCache, IOperatingContext operatingContext)
        {
            try
            {
                // The base collects the generic keys first, and this override adds the
                // view-specific keys to the same concurrent bag.
                base.CollectTranslationKeys(viewElementPackDefinition, translationKeys, fieldEditorCache, operatingContext);

                // capture the Element Pack specific translation keys
                foreach (var key in viewElementPackDefinition.ViewDefinitionProperties.TranslationKeys)
                {
                    translationKeys.Add(key);
                }

                // Each region is itself a field value provider, so its display fields are
                // extracted first, followed by every diagram node in it that provides field
                // values.
                foreach (var viewElementDefinitionRegion in viewElementPackDefinition.ViewDefinitionRegions)
                {
                    // Capture text from the Element Pack Elements
                    ExtractTranslationKeys(viewElementDefinitionRegion, translationKeys, fieldEditorCache);

                    // ToList takes a snapshot of the matching nodes before keys are extracted from
                    // each one.
                    foreach (var pattern in viewElementDefinitionRegion.ViewDiagramModel.ViewDiagramNodes.OfType<IViewElementFieldValueProvider>().ToList())
                    {
                        ExtractTranslationKeys(pattern, translationKeys, fieldEditorCache);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "collecting translation keys from the view [{0}]", viewElementPackDefinition);
                throw;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Asigns the missing view count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int AssignMissingViewCount()
        {
            // Post-increment under the lock returns the value from before the increment, so two
            // concurrent callers get different numbers, for example 3 and 4.
            int returnValue;
            lock (m_Lock)
            {
                returnValue = m_MissingViewCount++;
            }

            return returnValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearAllDefintions()
        {
            // Each cached placeholder is removed through RemoveDefinition so that it also leaves
            // the store it was registered in by CreateMissingView.
            foreach (var missingViewDef in m_ViewCollection.Values)
            {
                RemoveDefinition(missingViewDef); 
            }

            // Emptying the cache makes later CreateMissingView calls build fresh placeholders, and
            // resetting the counter restarts their numbering at 0.
            m_ViewCollection.Clear();
            ClearMissingViewCount();
        }

        /// <summary>
        /// Resets the missing view count
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearMissingViewCount()
        {
            lock (m_Lock)
            {
                m_MissingViewCount = 0 ;
            }
        }

        /// <summary>
        /// Handles clearing all Missing Views on Project Load
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetOnProjectLoad(ProjectLoadBeginEventData obj)
        {
            // The event data is not used; a project load only clears placeholders and the counter,
            // without the base removal that RemoveAllDefinitions also performs.
            ClearAllDefintions();
        }

        #endregion
    }
}
