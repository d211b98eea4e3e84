/*
 * Passes CEF page-loading callbacks to the delegate browser: loading state, load errors, load
 * start and load end. The CefBrowser argument is dropped on every call.
 */
using System;
using Renravel.Common.Utility;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class DelegatingCefLoadHandler : CefLoadHandler
    {
        private readonly ICefBrowser _delegateBrowser;

        public DelegatingCefLoadHandler(ICefBrowser delegateBrowser)
        {
            Guard.NullArgument(delegateBrowser, "delegateBrowser");

            _delegateBrowser = delegateBrowser;
        }

        protected override void OnLoadingStateChange(CefBrowser browser, Boolean isLoading, Boolean canGoBack, Boolean canGoForward)
        {
            _delegateBrowser.OnLoadingStateChange(isLoading, canGoBack, canGoForward);
        }

        protected override void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, String errorText, String failedUrl)
        {
            _delegateBrowser.OnLoadError(frame, errorCode, errorText, failedUrl);
        }

        /// <summary>
        /// The transition type is not passed on; the delegate receives only the frame.
        /// </summary>
        protected override void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType)
        {
            _delegateBrowser.OnLoadStart(frame);
        }

        /// <summary>
        /// The HTTP status code from CEF is passed on with the frame, as given.
        /// </summary>
        protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, Int32 httpStatusCode)
        {
            _delegateBrowser.OnLoadEnd(frame, httpStatusCode);
        }
    }
}
