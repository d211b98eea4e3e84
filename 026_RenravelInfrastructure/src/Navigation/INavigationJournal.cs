/*
 * Extends the Prism region navigation journal with a default result callback, a read-only view of
 * its entries and removal by URI.
 */
using System;
using System.Collections.ObjectModel;

using Prism.Regions;

using Renravel.Common.Identifiers;

namespace Renravel.Infrastructure.Navigation
{
    public interface INavigationJournal : IRegionNavigationJournal
    {
        Action<NavigationResult> DefaultNavigationResultAction { get; set; }

        ReadOnlyCollection<IRegionNavigationJournalEntry> NavigationJournal { get; }
        void RemoveEntry(Uri entryUri);
    }
}
