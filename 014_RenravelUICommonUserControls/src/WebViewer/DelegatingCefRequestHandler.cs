/*
 * Lets an optional RequestHandler on the delegate browser decide about navigation, and otherwise
 * falls back to CEF's default behaviour. For each resource request it creates a
 * DelegatingCefResourceRequestHandler around the same delegate browser.
 */
using System;
using Renravel.Common.Utility;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class DelegatingCefRequestHandler : CefRequestHandler
    {
        private readonly ICefBrowser _delegateBrowser;

        public DelegatingCefRequestHandler(ICefBrowser delegateBrowser)
        {
            Guard.NullArgument(delegateBrowser, "delegateBrowser");

            _delegateBrowser = delegateBrowser;
        }

        protected override Boolean OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, Boolean userGesture, Boolean isRedirect)
        {
            // With no RequestHandler set, the base class decides whether navigation goes ahead.
            if (_delegateBrowser.RequestHandler == null)
                return base.OnBeforeBrowse(browser, frame, request, userGesture, isRedirect);

            // The userGesture flag is not passed on to the delegate's handler.
            return _delegateBrowser.RequestHandler.OnBeforeBrowse(browser, frame, request, isRedirect);
        }

        protected override CefResourceRequestHandler GetResourceRequestHandler(CefBrowser browser, CefFrame frame, CefRequest request, Boolean isNavigation, Boolean isDownload, String requestInitiator, ref Boolean disableDefaultHandling)
        {
            // A new handler is made for every request, and disableDefaultHandling is left
            // unchanged.
            return new DelegatingCefResourceRequestHandler(_delegateBrowser);
        }
    }
}
