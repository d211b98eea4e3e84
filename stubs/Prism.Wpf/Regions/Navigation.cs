// Stand-in for Prism.Regions navigation (Prism.Wpf): navigation contracts, context, parameters and result, the
// region navigation service, the journal contracts, and the content loader that finds or creates the target.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommonServiceLocator;

namespace Prism.Regions
{
    /// <summary>
    /// A region's navigation service tells the active INavigationAware items they are left, gets
    /// the target from the content loader, activates it, records it in the journal and calls back.
    /// Unlike Prism, these contracts have no RequestNavigate overloads that take
    /// NavigationParameters, there is no IConfirmNavigationRequest step, and there are no
    /// Navigating or NavigationFailed events.
    /// </summary>
    public interface INavigateAsync
    {
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback);
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>Query-string parameters of a navigation, kept in order.</summary>
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        /// <summary>Reads "?a=1&amp;b=2" (the leading '?' is optional); names and values are unescaped.</summary>
        public NavigationParameters(string query)
        {
            if (string.IsNullOrWhiteSpace(query)) return;
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var key = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                Add(Uri.UnescapeDataString(key), Uri.UnescapeDataString(value));
            }
        }

        public object this[string key] => _entries.FirstOrDefault(entry => string.Equals(entry.Key, key, StringComparison.Ordinal)).Value;

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(entry => entry.Key);

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(entry => string.Equals(entry.Key, key, StringComparison.Ordinal));

        /// <summary>The first value under the key, converted to T; default(T) when the key is missing.</summary>
        public T GetValue<T>(string key)
        {
            var value = this[key];
            if (value == null) return default(T);
            if (value is T typed) return typed;
            var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (targetType.IsEnum) return (T)Enum.Parse(targetType, Convert.ToString(value, CultureInfo.InvariantCulture));
            return (T)Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>"?a=1&amp;b=2" with escaped names and values, or an empty string when there are none.</summary>
        public override string ToString()
        {
            if (_entries.Count == 0) return string.Empty;
            return "?" + string.Join("&", _entries.Select(entry =>
                Uri.EscapeDataString(entry.Key) + "=" + Uri.EscapeDataString(Convert.ToString(entry.Value, CultureInfo.InvariantCulture) ?? string.Empty)));
        }
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri)
            : this(navigationService, uri, null)
        {
        }

        /// <summary>The parameters are the URI's query followed by the ones given.</summary>
        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters navigationParameters)
        {
            NavigationService = navigationService;
            Uri = uri;
            var original = uri?.OriginalString ?? string.Empty;
            var queryStart = original.IndexOf('?');
            Parameters = new NavigationParameters(queryStart < 0 ? null : original.Substring(queryStart));
            if (navigationParameters != null)
                foreach (var parameter in navigationParameters) Parameters.Add(parameter.Key, parameter.Value);
        }

        public IRegionNavigationService NavigationService { get; }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        public bool? Result { get; }

        public Exception Error { get; }

        public NavigationContext Context { get; }
    }

    public class RegionNavigationEventArgs : EventArgs
    {
        public RegionNavigationEventArgs(NavigationContext navigationContext)
        {
            NavigationContext = navigationContext ?? throw new ArgumentNullException(nameof(navigationContext));
        }

        public NavigationContext NavigationContext { get; }

        public Uri Uri => NavigationContext.Uri;
    }

    public interface IRegionNavigationJournalEntry
    {
        Uri Uri { get; set; }

        NavigationParameters Parameters { get; set; }
    }

    public class RegionNavigationJournalEntry : IRegionNavigationJournalEntry
    {
        public Uri Uri { get; set; }

        public NavigationParameters Parameters { get; set; }

        public override string ToString() => Uri?.ToString() ?? base.ToString();
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }

        bool CanGoForward { get; }

        IRegionNavigationJournalEntry CurrentEntry { get; }

        INavigateAsync NavigationTarget { get; set; }

        void GoBack();

        void GoForward();

        void RecordNavigation(IRegionNavigationJournalEntry entry, bool persistInHistory);

        void Clear();
    }

    public interface IRegionNavigationService : INavigateAsync
    {
        IRegion Region { get; set; }

        IRegionNavigationJournal Journal { get; }

        event EventHandler<RegionNavigationEventArgs> Navigated;
    }

    /// <summary>
    /// Navigates a region: tells the active items they are left, loads the target through the content loader,
    /// activates it, records it in the journal, tells it it was navigated to, then calls back and raises Navigated.
    /// A failure calls back with the error.
    /// </summary>
    public class RegionNavigationService : IRegionNavigationService
    {
        private readonly IRegionNavigationContentLoader _contentLoader;

        public RegionNavigationService(IRegionNavigationContentLoader regionNavigationContentLoader, IRegionNavigationJournal journal)
        {
            _contentLoader = regionNavigationContentLoader ?? throw new ArgumentNullException(nameof(regionNavigationContentLoader));
            Journal = journal ?? throw new ArgumentNullException(nameof(journal));
            Journal.NavigationTarget = this;
        }

        public event EventHandler<RegionNavigationEventArgs> Navigated;

        public IRegion Region { get; set; }

        public IRegionNavigationJournal Journal { get; }

        /// <summary>
        /// Prism also calls OnNavigatedFrom and OnNavigatedTo on a view's DataContext when that
        /// implements INavigationAware. Here only the view object itself is told.
        /// </summary>
        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
        {
            if (navigationCallback == null) throw new ArgumentNullException(nameof(navigationCallback));
            var navigationContext = new NavigationContext(this, target);
            try
            {
                if (Region == null) throw new InvalidOperationException("The navigation service has no region.");
                if (target == null) throw new ArgumentNullException(nameof(target));

                foreach (var activeView in Region.ActiveViews.OfType<INavigationAware>().ToList())
                    activeView.OnNavigatedFrom(navigationContext);

                var view = _contentLoader.LoadContent(Region, navigationContext);
                Region.Activate(view);

                Journal.RecordNavigation(new RegionNavigationJournalEntry { Uri = target, Parameters = navigationContext.Parameters }, true);

                (view as INavigationAware)?.OnNavigatedTo(navigationContext);
            }
            catch (Exception exception)
            {
                navigationCallback(new NavigationResult(navigationContext, exception));
                return;
            }

            navigationCallback(new NavigationResult(navigationContext, true));
            Navigated?.Invoke(this, new RegionNavigationEventArgs(navigationContext));
        }
    }

    public interface IRegionNavigationContentLoader
    {
        object LoadContent(IRegion region, NavigationContext navigationContext);
    }

    /// <summary>
    /// Finds the item of the region that the URI names (by type name) and that accepts the navigation, or
    /// resolves a new one from the service locator under that name and adds it to the region.
    /// </summary>
    public class RegionNavigationContentLoader : IRegionNavigationContentLoader
    {
        private readonly IServiceLocator _serviceLocator;

        public RegionNavigationContentLoader(IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator ?? throw new ArgumentNullException(nameof(serviceLocator));
        }

        public object LoadContent(IRegion region, NavigationContext navigationContext)
        {
            if (region == null) throw new ArgumentNullException(nameof(region));
            if (navigationContext == null) throw new ArgumentNullException(nameof(navigationContext));

            var contract = GetContractFromNavigationContext(navigationContext);
            // Only the candidate itself is asked through IsNavigationTarget. Prism also asks a
            // view's DataContext, so here a view model that would decline does not stop its view
            // from being reused.
            var view = GetCandidatesFromRegion(region, contract).FirstOrDefault(candidate =>
                !(candidate is INavigationAware navigationAware) || navigationAware.IsNavigationTarget(navigationContext));
            if (view != null) return view;

            view = CreateNewRegionItem(contract);
            region.Add(view);
            return view;
        }

        protected virtual object CreateNewRegionItem(string candidateTargetContract)
        {
            try
            {
                return _serviceLocator.GetInstance<object>(candidateTargetContract);
            }
            catch (ActivationException exception)
            {
                throw new InvalidOperationException($"Cannot create navigation target {candidateTargetContract}.", exception);
            }
        }

        /// <summary>The URI's path without query or slashes, unescaped: "OrderViewModel?Id=5" gives "OrderViewModel".</summary>
        protected virtual string GetContractFromNavigationContext(NavigationContext navigationContext)
        {
            var original = navigationContext.Uri.OriginalString;
            var queryStart = original.IndexOf('?');
            var path = queryStart < 0 ? original : original.Substring(0, queryStart);
            if (navigationContext.Uri.IsAbsoluteUri) path = navigationContext.Uri.AbsolutePath;
            return Uri.UnescapeDataString(path).Trim('/');
        }

        protected virtual IEnumerable<object> GetCandidatesFromRegion(IRegion region, string candidateNavigationContract)
        {
            if (region == null) throw new ArgumentNullException(nameof(region));
            return region.Views.Where(view =>
                string.Equals(view.GetType().Name, candidateNavigationContract, StringComparison.Ordinal) ||
                string.Equals(view.GetType().FullName, candidateNavigationContract, StringComparison.Ordinal));
        }
    }
}
