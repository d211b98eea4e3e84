/*
 * Tests the studio's navigation journal on top of Prism region navigation. OrderPage is registered
 * in a Unity container under its class name. The navigation service loads it into a single-active
 * region for URIs such as "OrderPage?Id=5", and the journal records each URI for GoBack and
 * GoForward. Each page decides through IsNavigationTarget whether it is reused, so each distinct
 * Id gets its own view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Xunit;
using Journal = Renravel.Infrastructure.Navigation.RegionNavigationJournal;

namespace UI.Tests
{
    /// <summary>A page that is the navigation target for the order whose Id the query names.</summary>
    internal class OrderPage : INavigationAware
    {
        public string Id { get; private set; }
        /// <summary>
        /// Prism reuses an existing view in the region when this returns true and otherwise creates
        /// a new page. A query without Id reads as null.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => Id == navigationContext.Parameters["Id"] as string;
        public void OnNavigatedTo(NavigationContext navigationContext) => Id = navigationContext.Parameters["Id"] as string;
        public void OnNavigatedFrom(NavigationContext navigationContext) { }
    }

    public class NavigationTests
    {
        private readonly Region _region = new SingleActiveRegion { Name = "PrimaryWorkspaceRegion", RegionManager = new RegionManager() };
        private readonly Journal _journal = new Journal();
        private readonly RegionNavigationService _navigation;

        public NavigationTests()
        {
            var container = new UnityContainer();
            // The URI path "OrderPage" resolves to the page through this registration name.
            container.RegisterType<object, OrderPage>(nameof(OrderPage));
            _navigation = new RegionNavigationService(new RegionNavigationContentLoader(new UnityServiceLocatorAdapter(container)), _journal) { Region = _region };
        }

        private string Navigate(string uri)
        {
            _navigation.RequestNavigate(new Uri(uri, UriKind.Relative), result => Assert.True(result.Result, result.Error?.ToString()));
            // The active view is read right after the call, so this relies on the navigation
            // having completed by the time RequestNavigate returns.
            return ((OrderPage)_region.ActiveViews.Single()).Id;
        }

        private string[] Entries => _journal.NavigationJournal.Select(entry => entry.Uri.OriginalString).ToArray();

        [Fact]
        public void JournalGoesBackAndForwardWithTheQueryOfEachEntry()
        {
            Navigate("OrderPage?Id=5");
            Navigate("OrderPage?Id=7");

            _journal.GoBack();
            Assert.Equal("5", ((OrderPage)_region.ActiveViews.Single()).Id);
            Assert.True(_journal.CanGoForward);
            Assert.Equal(2, Entries.Length);

            _journal.GoForward();
            Assert.Equal("7", ((OrderPage)_region.ActiveViews.Single()).Id);
            Assert.False(_journal.CanGoForward);
            // Id 7 did not match the page for Id 5, so two pages exist, and going back and forward
            // only switches which one is active.
            Assert.Equal(2, _region.Views.Count());
        }

        [Fact]
        public void RevisitedUriMovesToTheEndAndKeepsLaterHistory()
        {
            Navigate("OrderPage?Id=1");
            Navigate("OrderPage?Id=2");
            Navigate("OrderPage?Id=3");
            _journal.GoBack();
            // The journal is now back at the entry for Id 1, with the entries for 2 and 3 ahead of
            // it.
            _journal.GoBack();

            // The existing page for Id 2 is reused, because its IsNavigationTarget matches the
            // query.
            Assert.Equal("2", Navigate("OrderPage?Id=2"));

            // The earlier entry of the same URI goes; the new one follows the current entry, and entry 3 stays.
            Assert.Equal(new[] { "OrderPage?Id=1", "OrderPage?Id=2", "OrderPage?Id=3" }, Entries);
            Assert.Equal("OrderPage?Id=2", _journal.CurrentEntry.Uri.OriginalString);
            Assert.True(_journal.CanGoForward);
        }
    }
}
