/*
 * Builds and caches a deduplicated list of translation keys gathered from the view,
 * view-element-pack and entity definition services, then hands a sorted copy to a UI-bound
 * collection through a dispatcher. The cache is rebuilt on a background task when it is empty or
 * older than the latest recorded update timestamp of view, pack, entity or locale models. A
 * project-load event clears it. Locale entries for a given library are merged into each call's
 * result but never stored in the cache. The shared fields are checked both before and inside a
 * lock, so concurrent callers normally trigger only one rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Extension;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Localization;
using MiriRa.Project;
using MiriRa.Translation;

namespace MiriRa.View
{
    [Singleton]
    public class TranslationKeyAggregatorService : ITranslationKeyAggregatorService
    {
        /// <summary>
        /// Guards the rebuild of _aggregateTranslationKeys and _lastUpdateTimestamp so that two
        /// background tasks do not both query the definition services.
        /// </summary>
        private readonly object _syncLock = new object();

        public static ITranslationKeyAggregatorService Current => ServiceFactory.Current.GetSingleton<ITranslationKeyAggregatorService>();

        /// <summary>
        /// Ticks of DateTime.Now at the last rebuild, compared against
        /// GetLatestModelUpdateTimestamp. Reset sets it to 0, so any recorded model update later
        /// than that forces a rebuild.
        /// </summary>
        private long _lastUpdateTimestamp;
        private IList<string> _aggregateTranslationKeys;

        public TranslationKeyAggregatorService()
        {
            // The service is a singleton, so this subscription lives for the whole session. Each
            // project load drops the cached keys so that keys from a previously loaded project are
            // not offered.
            CompositeEventBase<ProjectLoadedEvent, ProjectLoadedEventData>.SubscribeUsing(o => Reset());
        }

        /// <summary>
        /// Returns as soon as the work is queued. The keys reach translationKeys later, on the
        /// dispatcher's thread. Passing a null collection or dispatcher only refreshes the cache.
        /// </summary>
        public void CollectAggregateTranslationKeys(ObservableCollection<string> translationKeys, ILibraryDefinition libraryDefinition, Dispatcher dispatcher, IOperatingContext operatingContext)
        {
            try
            {
                BackgroundTaskUtil.ExecuteAsync(() =>
                                      {
                                          // Reads the field once into a local, so the rest of the
                                          // task uses one list even if Reset or another rebuild
                                          // replaces the field meanwhile.
                                          IList<string> cachedKeys = _aggregateTranslationKeys;
                                          if (cachedKeys == null || _lastUpdateTimestamp < GetLatestModelUpdateTimestamp())
                                          {
                                              lock (_syncLock)
                                              {
                                                  cachedKeys = _aggregateTranslationKeys;
                                                  // Checked again under the lock because another task
                                                  // may have finished a rebuild while this one was
                                                  // waiting, in which case its fresh list is reused.
                                                  if (cachedKeys == null || _lastUpdateTimestamp < GetLatestModelUpdateTimestamp())
                                                  {
                                                      // A HashSet is used so that a key reported by more
                                                      // than one of the three services appears only once.
                                                      HashSet<string> aggregateKeys = new HashSet<string>();
                                                      aggregateKeys.AddRange(((IViewElementContainerService<IViewDefinition>)ViewDefinitionService.Current).FindAggregateTranslationKeys(operatingContext));
                                                      aggregateKeys.AddRange(((IViewElementContainerService<IViewElementPackDefinition>)ViewElementPackDefinitionService.Current).FindAggregateTranslationKeys(operatingContext));
                                                      aggregateKeys.AddRange(EntityDefinitionService.Current.FindAggregateTranslationKeys(operatingContext));
                                                      cachedKeys = aggregateKeys.ToList();
                                                      _aggregateTranslationKeys = cachedKeys;
                                                      // The timestamp is stamped after the new list is
                                                      // stored, so a reader that sees the new time also
                                                      // finds a current list.
                                                      _lastUpdateTimestamp = DateTime.Now.Ticks;
                                                  }
                                              }
                                          }

                                          if (translationKeys != null &&
                                              dispatcher != null)
                                          {
                                              // Copies the cache so that locale keys merged below
                                              // stay local to this call and never leak into the
                                              // shared list.
                                              HashSet<string> combinedKeys = new HashSet<string>(cachedKeys);

                                              if (libraryDefinition != null)
                                              {
                                                  // Only the locale entries for the current project's
                                                  // default locale are added, and only when a library
                                                  // is given.
                                                  combinedKeys.AddRange(LocaleDefinitionService.Current.FindAggregateLocaleEntries(libraryDefinition, ProjectDefinition.Current.DisplaySettings.DefaultLocale, operatingContext).Keys);
                                              }

                                              List<string> aggregateKeys = combinedKeys.ToList();
                                              // Sorted with the default string comparer, so the
                                              // collection receives keys in alphabetical order.
                                              aggregateKeys.Sort();

                                              // The ObservableCollection is changed on the
                                              // dispatcher's thread. AddRange appends, so existing
                                              // items stay and calling twice on the same
                                              // collection adds the keys again.
                                              dispatcher.ExecAction(() => translationKeys.AddRange(aggregateKeys));
                                          }
                                      });
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving the aggregate translation keys");
                // The failure is logged and then rethrown unchanged to the caller.
                throw;
            }
        }

        /// <summary>
        /// Returns the newest stored update timestamp across the four model types whose changes can
        /// alter the set of keys.
        /// </summary>
        private long GetLatestModelUpdateTimestamp()
        {
            return UserSettings.Current.GetLatestModelUpdateTimestamp(ModelType.View,
                                                                      ModelType.ViewElementPack,
                                                                      ModelType.Entity,
                                                                      ModelType.Locale);
        }

        private void Reset()
        {
            _lastUpdateTimestamp = 0;
            _aggregateTranslationKeys = null;
        }
    }
}
