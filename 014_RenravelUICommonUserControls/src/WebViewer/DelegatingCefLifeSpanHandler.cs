/*
 * Tells the delegate browser when CEF has created the native browser, passing the CefBrowser on as
 * it is.
 */
using Renravel.Common.Utility;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class DelegatingCefLifeSpanHandler : CefLifeSpanHandler
    {
        private readonly ICefBrowser _delegateBrowser;

        public DelegatingCefLifeSpanHandler(ICefBrowser delegateBrowser)
        {
            Guard.NullArgument(delegateBrowser, "delegateBrowser");

            _delegateBrowser = delegateBrowser;
        }

        protected override void OnAfterCreated(CefBrowser browser)
        {
            _delegateBrowser.OnAfterCreated(browser);
        }
    }
}
