// Stand-in for the Xilium.CefGlue handler base classes: each holds, as abstract, the callbacks the web viewer overrides.
using System;

namespace Xilium.CefGlue
{
    /// <summary>
    /// In the library these getters are virtual and each returns null by default, so a client
    /// overrides only the handlers it needs. Here all six are abstract, and every subclass must
    /// supply each one.
    /// </summary>
    public abstract class CefClient
    {
        protected abstract CefRequestHandler GetRequestHandler();

        protected abstract CefLifeSpanHandler GetLifeSpanHandler();

        protected abstract CefDisplayHandler GetDisplayHandler();

        protected abstract CefRenderHandler GetRenderHandler();

        protected abstract CefLoadHandler GetLoadHandler();

        protected abstract CefContextMenuHandler GetContextMenuHandler();
    }

    /// <summary>
    /// The library declares the load, display, life-span and context-menu callbacks as virtual
    /// methods that do nothing by default. This stub makes them abstract, and with no engine none
    /// of them is ever called.
    /// </summary>
    public abstract class CefLoadHandler
    {
        protected abstract void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward);

        protected abstract void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl);

        protected abstract void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType);

        protected abstract void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode);
    }

    public abstract class CefDisplayHandler
    {
        protected abstract void OnAddressChange(CefBrowser browser, CefFrame frame, string url);

        protected abstract void OnTitleChange(CefBrowser browser, string title);

        protected abstract bool OnTooltip(CefBrowser browser, string text);

        protected abstract void OnStatusMessage(CefBrowser browser, string value);

        protected abstract bool OnConsoleMessage(CefBrowser browser, CefLogSeverity level, string message, string source, int line);
    }

    public abstract class CefLifeSpanHandler
    {
        protected abstract void OnAfterCreated(CefBrowser browser);
    }

    public abstract class CefContextMenuHandler
    {
        protected abstract void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model);
    }

    public abstract class CefRenderHandler
    {
        protected abstract CefAccessibilityHandler GetAccessibilityHandler();

        protected abstract bool GetRootScreenRect(CefBrowser browser, ref CefRectangle rect);

        protected abstract void GetViewRect(CefBrowser browser, out CefRectangle rect);

        protected abstract bool GetScreenPoint(CefBrowser browser, int viewX, int viewY, ref int screenX, ref int screenY);

        protected abstract bool GetScreenInfo(CefBrowser browser, CefScreenInfo screenInfo);

        protected abstract void OnPopupShow(CefBrowser browser, bool show);

        protected abstract void OnPopupSize(CefBrowser browser, CefRectangle rect);

        protected abstract void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height);

        protected abstract void OnAcceleratedPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr sharedHandle);

        protected abstract void OnCursorChange(CefBrowser browser, IntPtr cursorHandle, CefCursorType type, CefCursorInfo customCursorInfo);

        protected abstract void OnScrollOffsetChanged(CefBrowser browser, double x, double y);

        protected abstract void OnImeCompositionRangeChanged(CefBrowser browser, CefRange selectedRange, CefRectangle[] characterBounds);
    }

    public abstract class CefRequestHandler
    {
        /// <summary>false lets the navigation go ahead.</summary>
        protected virtual bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect) => false;

        protected abstract CefResourceRequestHandler GetResourceRequestHandler(CefBrowser browser, CefFrame frame, CefRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
    }

    public abstract class CefResourceRequestHandler
    {
        /// <summary>Continue lets the resource load.</summary>
        protected virtual CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefRequestCallback callback) => CefReturnValue.Continue;

        protected abstract CefCookieAccessFilter GetCookieAccessFilter(CefBrowser browser, CefFrame frame, CefRequest request);
    }

    public abstract class CefSchemeHandlerFactory
    {
        protected abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);
    }

    public abstract class CefResourceHandler
    {
        protected abstract bool Open(CefRequest request, out bool handleRequest, CefCallback callback);

        protected abstract void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl);

        protected abstract bool Skip(long bytesToSkip, out long bytesSkipped, CefResourceSkipCallback callback);

        protected abstract bool Read(IntPtr dataOut, int bytesToRead, out int bytesRead, CefResourceReadCallback callback);

        protected abstract void Cancel();
    }
}
