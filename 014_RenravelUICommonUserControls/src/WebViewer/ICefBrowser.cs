using System.Windows.Input;

using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    /// <summary>
    /// Interface to manipulate CefBrowser objects.
    /// </summary>
    public interface ICefBrowser
    {
        /// <summary>
        /// Request handler of the browser.
        /// </summary>
        ICefRequestHandler RequestHandler { get; set; }

        /// <summary>
        /// Gets the current screen corrdinates from the provided view coordinates.
        /// See CefGlue's CefRenderHandler.GetScreenPoint for more information.
        /// </summary>
        /// <param name="viewX">Left edge of the display rectangle.</param>
        /// <param name="viewY">Top edge of the display rectangle.</param>
        /// <param name="screenX">Left edge of the display rectangle relative to the screen.</param>
        /// <param name="screenY">Top edge of the display rectangle relative to the screen.</param>
        /// <returns>True if the coordinates were successfully translated and false otherwise. If false is
        /// returned, the translation is invalid and the supplied coordinates will remain untouched.</returns>
        bool GetScreenPoint(int viewX, int viewY, ref int screenX, ref int screenY);

        /// <summary>
        /// Gets the screen view rectangle at the provided browser's URI.
        /// </summary>
        /// <param name="rect">Screen view rectangle for the supplied URI.</param>
        /// <returns>True if the rectangle was supplied and false otherwise. If false is
        /// returned, the rectangle is invalid and the supplied rectangle will remain untouched.</returns>
        bool GetViewRect(out CefRectangle rect);

        /// <summary>
        /// Occurs when the address changes.
        /// </summary>
        /// <param name="frame">Frame reporting the change.</param>
        /// <param name="newUrl">New URL.</param>
        void OnAddressChange(CefFrame frame, string newUrl);

        /// <summary>
        /// Occurs after a new CEF browser has been created.
        /// </summary>
        /// <param name="browser">Browser that was created.</param>
        void OnAfterCreated(CefBrowser browser);

        /// <summary>
        /// Occurs before displaying a context menu.
        /// </summary>
        /// <param name="frame">Frame requesting the context menu.</param>
        /// <param name="state">State of the context menu parameters.</param>
        /// <param name="model">Model of the menu.</param>
        void OnBeforeContextMenu(CefFrame frame, CefContextMenuParams state, CefMenuModel model);

        /// <summary>
        /// Occurs when a log message has been output in the console.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="level">Log level.</param>
        /// <param name="source">Log source.</param>
        /// <param name="line">Line of text to log.</param>
        /// <returns>True if handled and false otherwise.</returns>
        bool OnConsoleMessage(string message, CefLogSeverity level, string source, int line);

        /// <summary>
        /// Changes the mouse courssor.
        /// </summary>
        /// <param name="cursor">New mouse cursor to use when hovering the mouse over the browser.</param>
        void OnCursorChange(Cursor cursor);

        /// <summary>
        /// Occurs when the frame is done loading.
        /// </summary>
        /// <param name="frame">Frame that has loaded.</param>
        /// <param name="httpStatusCode">Load status code.</param>
        void OnLoadEnd(CefFrame frame, int httpStatusCode);

        /// <summary>
        /// Occurs when the frame fails to load successfully.
        /// </summary>
        /// <param name="frame">Frame requesting the context menu.</param>
        /// <param name="errorCode">Error code returned by the load.</param>
        /// <param name="errorText">Text describing the error.</param>
        /// <param name="failedUrl">URL that failed to load.</param>
        void OnLoadError(CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl);

        /// <summary>
        /// Occurs when the frame has started loading.
        /// </summary>
        /// <param name="frame">Frame that has started loading.</param>
        void OnLoadStart(CefFrame frame);

        /// <summary>
        /// Occurs when the loading state has changed.
        /// </summary>
        /// <param name="isLoading">Whether the frame is loading.</param>
        /// <param name="canGoBack">Whether the frame can navigate backward.</param>
        /// <param name="canGoForward">Whether the frame can navigate forward.</param>
        void OnLoadingStateChange(bool isLoading, bool canGoBack, bool canGoForward);

        /// <summary>
        /// Occurs when a rectangle in the browser needs updating.
        /// </summary>
        /// <param name="type">Indicates whether the element is the view or the popup widget.</param>
        /// <param name="dirtyRects">Array of dirty rectangles.</param>
        /// <param name="buffer">Contents of the updating rectangle.</param>
        /// <param name="width">Width of the buffer.</param>
        /// <param name="height">Height of the buffer.</param>
        void OnPaint(
            CefPaintElementType type,
            CefRectangle[] dirtyRects,
            System.IntPtr buffer,
            int width,
            int height);

        /// <summary>
        /// Occurs when the mouse is hovering over a link.
        /// </summary>
        /// <param name="text">Link's URL.</param>
        void OnStatusMessage(string text);

        /// <summary>
        /// Occurs when the browser's title changes.
        /// </summary>
        /// <param name="title">New title text.</param>
        void OnTitleChange(string title);

        /// <summary>
        /// Occurs when the browser needs to show or hide a tooltip.
        /// </summary>
        /// <param name="text">Tooltip text. Empty to hide.</param>
        /// <returns>True to prevent the default tool tip handling.</returns>
        bool OnTooltip(string text);
    }
}
