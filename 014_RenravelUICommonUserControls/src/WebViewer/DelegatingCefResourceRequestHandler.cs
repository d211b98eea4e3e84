/*
 * Hands CEF's per-request hook that runs before a resource loads to the delegate browser's
 * optional RequestHandler, or to the base class when no RequestHandler is set. It also returns no
 * cookie filter.
 */
using Renravel.Common.Utility;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class DelegatingCefResourceRequestHandler : CefResourceRequestHandler
    {
        private readonly ICefBrowser _delegateBrowser;

        public DelegatingCefResourceRequestHandler(ICefBrowser delegateBrowser)
        {
            Guard.NullArgument(delegateBrowser, "delegateBrowser");

            _delegateBrowser = delegateBrowser;
        }

        protected override CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefRequestCallback callback)
        {
            if (_delegateBrowser.RequestHandler == null)
                return base.OnBeforeResourceLoad(browser, frame, request, callback);

            return _delegateBrowser.RequestHandler.OnBeforeResourceLoad(browser, frame, request, callback);
        }

        protected override CefCookieAccessFilter GetCookieAccessFilter(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            // Returning null means no cookie access filter is used for this request.
            return null;
        }
    }
}
