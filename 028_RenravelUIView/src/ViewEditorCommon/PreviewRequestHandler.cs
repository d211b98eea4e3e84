/*
 * Sets up CEF preview request handling that records the URL prefix in front of the default content
 * path when a navigation starts. Later resource requests containing that path are moved onto the
 * recorded root, with the file scheme swapped for the renravel scheme. Callbacks registered by key
 * run when a resource URL carries a matching "key" query parameter. OnBeforeBrowse must see a
 * matching URL before any rewrite can happen, and an empty default content path turns all of this
 * off.
 */
using Renravel.Common.Utility;
using Renravel.UI.Common.UserControls.WebViewer;
using Xilium.CefGlue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class PreviewRequestHandler : ICefRequestHandler
    {
        /// <summary>
        /// Maps a "key" query value to a callback that receives every query parameter; registering
        /// the same key again replaces the earlier callback.
        /// </summary>
        private readonly Dictionary<string, Func<Dictionary<string, string>, bool>> _requestHandlerRegistrarList = new Dictionary<string, Func<Dictionary<string, string>, bool>>();
        /// <summary>
        /// Stays null until a navigation URL contains the content path after its first character;
        /// rewriting is skipped while it is empty.
        /// </summary>
        private string _pageRootUrl = null;

        private string _defaultContentPath;

        public PreviewRequestHandler(string defaultContentPath)
        {
            _defaultContentPath = defaultContentPath;
        }

        public bool OnBeforeBrowse(CefBrowser browser, CefFrame frame,
         CefRequest request, bool isRedirect)
        {
            if (_defaultContentPath.IsNotEmpty())
            {
                int pathPos = request.Url.IndexOf(_defaultContentPath, StringComparison.OrdinalIgnoreCase);
                if (pathPos < 0)
                {
                    // Falls back to the backslash form, so a content path "a/b" also matches "a\b"
                    // in the URL.
                    pathPos = request.Url.IndexOf(_defaultContentPath.Replace("/", "\\"), StringComparison.OrdinalIgnoreCase);
                }

                if (pathPos > 0)
                {
                    _pageRootUrl = request.Url.Substring(0, pathPos);
                }
            }
            // Returning false lets the navigation proceed, so this method only observes.
            return false;
        }

        public void RegisterHandler(string key, Func<Dictionary<string, string>, bool> handler)
        {
            _requestHandlerRegistrarList[key] = handler;
        }

        public CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request,
          CefRequestCallback callback)
        {
            if (_defaultContentPath.IsNotEmpty())
            {
                string oldPath = request.Url;
                Dictionary<string, string> queryStrings = GetQueryStrings(new Uri(oldPath));
                if (queryStrings.TryGetValue("key", out var key))
                {
                    if (_requestHandlerRegistrarList.TryGetValue(key, out var handler))
                    {
                        // Removed before the call, so each registered callback runs at most once.
                        _requestHandlerRegistrarList.Remove(key);
                        bool handled = handler(queryStrings);
                        // A true result cancels the load; false lets it continue without the path
                        // rewrite below.
                        return handled ? CefReturnValue.Cancel : CefReturnValue.Continue;
                    }
                }

                // Only the slash form of the content path is searched here.
                int pos = oldPath.IndexOf(_defaultContentPath, StringComparison.OrdinalIgnoreCase);

                if (pos > 0 && _pageRootUrl.IsNotEmpty())
                {
                    // The resource path is joined to the recorded root and the file scheme is
                    // swapped for the renravel scheme.
                    request.Url = (_pageRootUrl + oldPath.Substring(pos)).Replace("file:///", "renravel:///");
                }
            }
            return CefReturnValue.Continue;
        }

        private static Dictionary<string, string> GetQueryStrings(Uri documentUri)
        {
            Guard.NullArgument(documentUri, nameof(documentUri));

            if (documentUri.Query.Length == 0)
            {
                return new Dictionary<string, string>();
            }
            var vals = HttpUtility.ParseQueryString(documentUri.Query);
            // Parameters without a name, such as "?flag", have a null key and are dropped;
            // repeated names come back as one comma-joined value.
            return vals.AllKeys.Where(key => key != null).ToDictionary(key => key, key => vals[key]);
        }
    }
}
