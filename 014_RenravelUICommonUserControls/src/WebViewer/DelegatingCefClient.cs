/*
 * Gives CEF a single client object whose handlers all pass their callbacks to one ICefBrowser. The
 * constructor checks the browser and builds one handler of each kind around it. The Get overrides
 * hand back those same instances each time CEF asks, so every callback for this client reaches the
 * same delegate browser. Request, life span, display, render, load and context-menu callbacks are
 * routed this way. Any other handler kind is left to the CefClient base class.
 */
using Renravel.Common.Utility;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class DelegatingCefClient : CefClient
    {
        private readonly DelegatingCefContextMenuHandler _contextMenuHandler;
        private readonly DelegatingCefDisplayHandler _displayHandler;
        private readonly DelegatingCefLifeSpanHandler _lifeSpanHandler;
        private readonly DelegatingCefLoadHandler _loadHandler;
        private readonly DelegatingCefRenderHandler _renderHandler;
        private readonly DelegatingCefRequestHandler _requestHandler;

        public DelegatingCefClient(ICefBrowser delegateBrowser)
        {
            // The argument is checked before any handler is built, so no handler is created around
            // a null browser.
            Guard.NullArgument(delegateBrowser, "delegateBrowser");

            _lifeSpanHandler = new DelegatingCefLifeSpanHandler(delegateBrowser);
            _displayHandler = new DelegatingCefDisplayHandler(delegateBrowser);
            _renderHandler = new DelegatingCefRenderHandler(delegateBrowser);
            _loadHandler = new DelegatingCefLoadHandler(delegateBrowser);
            _requestHandler = new DelegatingCefRequestHandler(delegateBrowser);
            _contextMenuHandler = new DelegatingCefContextMenuHandler(delegateBrowser);
        }

        /// <summary>
        /// The same instance is returned on every call, not a new one per request.
        /// </summary>
        protected override CefRequestHandler GetRequestHandler()
        {
            return _requestHandler;
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            return _lifeSpanHandler;
        }

        protected override CefDisplayHandler GetDisplayHandler()
        {
            return _displayHandler;
        }

        protected override CefRenderHandler GetRenderHandler()
        {
            return _renderHandler;
        }

        protected override CefLoadHandler GetLoadHandler()
        {
            return _loadHandler;
        }

        protected override CefContextMenuHandler GetContextMenuHandler()
        {
            return _contextMenuHandler;
        }
    }
}
