/*
 * Passes CEF display events to the delegate browser: address, title, tooltip, status text and
 * console messages. For tooltips and console messages, the delegate's Boolean result goes straight
 * back to CEF, so the delegate decides whether CEF's own handling is suppressed.
 */
using System;
using Renravel.Common.Utility;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class DelegatingCefDisplayHandler : CefDisplayHandler
    {
        private readonly ICefBrowser _delegateBrowser;

        public DelegatingCefDisplayHandler(ICefBrowser delegateBrowser)
        {
            Guard.NullArgument(delegateBrowser, "delegateBrowser");

            _delegateBrowser = delegateBrowser;
        }

        protected override void OnAddressChange(CefBrowser browser, CefFrame frame, String newUrl)
        {
            _delegateBrowser.OnAddressChange(frame, newUrl);
        }

        protected override void OnTitleChange(CefBrowser browser, String title)
        {
            _delegateBrowser.OnTitleChange(title);
        }

        protected override Boolean OnTooltip(CefBrowser browser, String text)
        {
            return _delegateBrowser.OnTooltip(text);
        }

        protected override void OnStatusMessage(CefBrowser browser, String text)
        {
            _delegateBrowser.OnStatusMessage(text);
        }

        protected override Boolean OnConsoleMessage(CefBrowser browser, CefLogSeverity level, String message, String source, Int32 line)
        {
            // The argument order changes here: the message comes before the level when it is
            // passed on.
            return _delegateBrowser.OnConsoleMessage(message, level, source, line);
        }
    }
}
