/*
 * Passes CEF's event before a context menu opens on to the delegate browser. The frame, menu
 * parameters and menu model are passed along, so the delegate can change the model before the menu
 * is shown.
 */
using Renravel.Common.Utility;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class DelegatingCefContextMenuHandler : CefContextMenuHandler
    {
        private readonly ICefBrowser _delegateBrowser;

        public DelegatingCefContextMenuHandler(ICefBrowser delegateBrowser)
        {
            Guard.NullArgument(delegateBrowser, "delegateBrowser");

            _delegateBrowser = delegateBrowser;
        }

        protected override void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
            // The CefBrowser argument is dropped; the delegate receives only the frame, parameters
            // and model.
            _delegateBrowser.OnBeforeContextMenu(frame, state, model);
        }
    }
}
