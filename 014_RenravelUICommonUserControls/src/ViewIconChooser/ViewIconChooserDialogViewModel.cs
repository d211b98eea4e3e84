/*
 * Shows icon previews for the project's libraries in an embedded browser and raises IconSelected
 * when a page request carries an icon id and name. The constructor maps every library to its
 * preview file path. LibrariesWithIcons keeps only those whose file exists and sorts them by name,
 * and InitializeModel selects the first. Selecting a library installs a request handler rooted at
 * the preview file's folder and publishes the file's path. The nested handler reads each resource
 * request's query string and serves one-shot registered callbacks, icon selections and URL
 * corrections under the drive root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using Renravel.Common.Extension;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Project;
using MiriRa.Utility;
using Renravel.UI.Common.UserControls.WebViewer;
using Xilium.CefGlue;
using Path = System.IO.Path;

namespace Renravel.UI.Common.UserControls.ViewIconChooser
{
    public partial class ViewIconChooserDialogViewModel : DataEditorViewModel, IViewIconChooserDialogViewModel
    {
        public event EventHandler<IconSelectedEventArgs> IconSelected;

        /// <summary>
        /// Built once, and it includes libraries whose preview file is missing; existence is
        /// checked only when LibrariesWithIcons is read.
        /// </summary>
        private readonly Dictionary<ILibraryDefinition, string> _libraryPreviewFilePaths;

        private string _selectedIconId;
        private bool _isIconViewLoading;
        private string _currentPreviewPath;
        private ILibraryDefinition _selectedLibrary;
        private ICefRequestHandler _requestHandler;

        public string SelectedIconId
        {
            get { return _selectedIconId; }
            set
            {
                // Ordinal comparison, so ids that differ only in case still count as a change and
                // raise notifications.
                if (string.Equals(_selectedIconId, value, StringComparison.Ordinal)) { return; }

                OnPropertyChanging();
                _selectedIconId = value;
                OnPropertyChanged();
            }
        }

        public bool IsIconViewLoading
        {
            get { return _isIconViewLoading; }
            set
            {
                if (_isIconViewLoading == value) { return; }

                OnPropertyChanging();
                _isIconViewLoading = value;
                OnPropertyChanged();
            }
        }

        public string CurrentPreviewPath
        {
            get { return _currentPreviewPath; }
            set
            {
                if (string.Equals(_currentPreviewPath, value, StringComparison.Ordinal)) { return; }

                OnPropertyChanging();
                _currentPreviewPath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new collection is built on every read, with a file-system check per library, so a
        /// preview file created later appears on the next read.
        /// </summary>
        public ObservableCollection<ILibraryDefinition> LibrariesWithIcons
        {
            get
            {
                return (from entry in _libraryPreviewFilePaths
                        where FileSystemAccessService.Current.FileExists(entry.Value)
                        select entry.Key)
                       .OrderBy(library => library.Name)
                       .ToObservable();
            }
        }

        public ILibraryDefinition SelectedLibrary
        {
            get { return _selectedLibrary; }
            set
            {
                if (Equals(_selectedLibrary, value)) { return; }

                OnPropertyChanging();
                _selectedLibrary = value;
                OnPropertyChanged();

                // The path comes from the dictionary built in the constructor, not from a new
                // file-system lookup.
                string selectedLibraryPreviewFilePath = _libraryPreviewFilePaths[SelectedLibrary];

                // An empty path keeps the previous request handler, but CurrentPreviewPath is
                // still updated below.
                if (!string.IsNullOrEmpty(selectedLibraryPreviewFilePath))
                {
                    // The handler's base directory is the folder that contains the preview file;
                    // it drives the URL rewriting in OnBeforeResourceLoad.
                    RequestHandler = new CustomCefRequestHandler(Path.GetDirectoryName(selectedLibraryPreviewFilePath), this);
                }

                CurrentPreviewPath = selectedLibraryPreviewFilePath;
            }
        }

        public ICefRequestHandler RequestHandler
        {
            get { return _requestHandler; }
            set
            {
                if (Equals(_requestHandler, value)) { return; }

                OnPropertyChanging();
                _requestHandler = value;
                OnPropertyChanged();
            }
        }

        public ViewIconChooserDialogViewModel(IViewIconChooserDialogView view) : base(view)
        {
            // Reads the project's libraries only here, so libraries added afterwards never get an
            // entry.
            _libraryPreviewFilePaths = ProjectDefinition.Current.Libraries.ToDictionary(library => library, library => FileSystemPathService.Current.GetIconPreviewFilePath(ProjectDefinition.Current, library));
        }

        public override void InitializeModel(Prism.Regions.NavigationContext navigationContext)
        {
            base.InitializeModel(navigationContext);

            // If no library has a preview file this assigns null, and the setter returns early
            // because the field is already null.
            SelectedLibrary = LibrariesWithIcons.FirstOrDefault();
        }

        protected virtual void OnIconSelected(IconSelectedEventArgs eventArgs)
        {
            // The local copy keeps a subscriber that unsubscribes between the null check and the
            // call from leaving a null delegate to invoke.
            EventHandler<IconSelectedEventArgs> handler = IconSelected;
            handler?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// A selection is reported through IconSelected, so committing has nothing to store.
        /// </summary>
        protected override void PerformCommitChanges()
        {
            /* Do nothing */
        }

        private class CustomCefRequestHandler : ICefRequestHandler
        {
            /// <summary>
            /// Callbacks keyed by the value of the "key" query parameter; each is removed on its
            /// first match.
            /// </summary>
            private readonly Dictionary<string, Func<Dictionary<string, string>, bool>> _resourceHandlers = new Dictionary<string, Func<Dictionary<string, string>, bool>>();
            private readonly ViewIconChooserDialogViewModel _viewModel;
            private string ResourceBaseDirectory { get; }

            public CustomCefRequestHandler(string resourceBaseDirectory, ViewIconChooserDialogViewModel viewModel)
            {
                _viewModel = viewModel;
                ResourceBaseDirectory = resourceBaseDirectory;
            }

            public bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool isRedirect)
            {
                // Returning false lets every navigation proceed.
                return false;
            }

            public void RegisterHandler(string url, Func<Dictionary<string, string>, bool> action)
            {
                // Registering the same url again replaces the earlier callback.
                _resourceHandlers[url] = action;
            }

            public CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefRequestCallback callback)
            {
                // Without a base directory no request is inspected and each one loads unchanged.
                if (ResourceBaseDirectory.IsNotEmpty())
                {
                    Dictionary<string, string> queryParams = GetQueryParameter(new Uri(request.Url));

                    if (queryParams.TryGetValue("key", out string customResourceKey)
                        && _resourceHandlers.TryGetValue(customResourceKey, out Func<Dictionary<string, string>, bool> action))
                    {
                        // The entry is removed before the callback runs, so each registration
                        // fires at most once.
                        _resourceHandlers.Remove(customResourceKey);
                        // A callback that returns false lets the request load, and one that
                        // returns true cancels it.
                        if (!action(queryParams)) { return CefReturnValue.Continue; }

                        return CefReturnValue.Cancel;
                    }

                    if (queryParams.TryGetValue("selectedIconId", out string selectedIconId)
                        && queryParams.TryGetValue("selectedIconName", out string selectedIconName))
                    {
                        // The event is raised through the view model's dispatcher rather than on
                        // the browser's callback thread, and cancelling the request stops the
                        // selection URL from loading.
                        _viewModel.Dispatcher.ExecAction(() => _viewModel.OnIconSelected(new IconSelectedEventArgs(selectedIconId, selectedIconName)));
                        return CefReturnValue.Cancel;
                    }

                    // Workaround for incorrect URL temporarily if page is being resized
                    string rootPath = Path.GetPathRoot(ResourceBaseDirectory).TrimEnd('\\');
                    string urlOrigin = "renravel:///" + rootPath;
                    if (request.Url.StartsWith(urlOrigin))
                    {
                        string url = request.Url.RemoveAll(urlOrigin).RemoveAll(ResourceBaseDirectory.RemoveAll(rootPath));
                        string correctUrl = "renravel:///" + ResourceBaseDirectory + @"/" + url.TrimStart('/', '\\');
                        // The comparison ignores case, so a URL that differs only in case is left
                        // as it is.
                        if (!string.Equals(request.Url, correctUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            request.Url = correctUrl;
                        }
                    }
                }

                return CefReturnValue.Continue;
            }

            private static Dictionary<string, string> GetQueryParameter(Uri documentUri)
            {
                Guard.NullArgument(documentUri, nameof(documentUri));

                // An empty query gives an empty dictionary, so neither lookup matches and the
                // request falls through to the URL check.
                if (documentUri.Query.Length == 0) { return new Dictionary<string, string>(); }

                var nameValueCollection = HttpUtility.ParseQueryString(documentUri.Query);
                // ParseQueryString returns URL-decoded values and a null key for a parameter
                // without "=". Such parameters are dropped, and a repeated key yields its values
                // joined by commas.
                return nameValueCollection.AllKeys.Where(key => key != null).ToDictionary(key => key, key => nameValueCollection[key]);
            }
        }
    }
}
