// Stand-in for the Xilium.CefGlue browser objects (browser, host, frame, request, response, callbacks). With no engine
// none of them is ever made, so their members only report that there is no engine.
using System;
using System.Collections.Specialized;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Unlike the library, where each call reaches the native browser object, every member of these
    /// classes throws the exception from CefRuntime.NoEngine, and Dispose does nothing.
    /// </summary>
    public sealed class CefBrowser : IDisposable
    {
        private CefBrowser()
        {
        }

        public CefBrowserHost GetHost() => throw CefRuntime.NoEngine();

        public CefFrame GetMainFrame() => throw CefRuntime.NoEngine();

        public void Dispose()
        {
        }
    }

    public sealed class CefBrowserHost : IDisposable
    {
        private CefBrowserHost()
        {
        }

        /// <summary>
        /// The library starts browser creation and later reports the browser through
        /// CefLifeSpanHandler.OnAfterCreated; this stub throws at once, so no browser is ever
        /// delivered.
        /// </summary>
        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, object extraInfo, object requestContext)
            => throw CefRuntime.NoEngine();

        public CefClient GetClient() => throw CefRuntime.NoEngine();

        public void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt) => throw CefRuntime.NoEngine();

        public void WasResized() => throw CefRuntime.NoEngine();

        public void CloseBrowser(bool forceClose) => throw CefRuntime.NoEngine();

        public void SendCaptureLostEvent() => throw CefRuntime.NoEngine();

        public void SendFocusEvent(bool setFocus) => throw CefRuntime.NoEngine();

        public void SendKeyEvent(CefKeyEvent keyEvent) => throw CefRuntime.NoEngine();

        public void SendMouseClickEvent(CefMouseEvent @event, CefMouseButtonType type, bool mouseUp, int clickCount) => throw CefRuntime.NoEngine();

        public void SendMouseMoveEvent(CefMouseEvent @event, bool mouseLeave) => throw CefRuntime.NoEngine();

        public void SendMouseWheelEvent(CefMouseEvent @event, int deltaX, int deltaY) => throw CefRuntime.NoEngine();

        public void Dispose()
        {
        }
    }

    public sealed class CefFrame
    {
        private CefFrame()
        {
        }

        public bool IsMain => throw CefRuntime.NoEngine();

        public string Url => throw CefRuntime.NoEngine();

        public void LoadUrl(string url) => throw CefRuntime.NoEngine();

        public void ExecuteJavaScript(string code, string url, int line) => throw CefRuntime.NoEngine();
    }

    public sealed class CefRequest
    {
        private CefRequest()
        {
        }

        public string Url
        {
            get => throw CefRuntime.NoEngine();
            set => throw CefRuntime.NoEngine();
        }
    }

    public sealed class CefResponse
    {
        private CefResponse()
        {
        }

        public string MimeType
        {
            get => throw CefRuntime.NoEngine();
            set => throw CefRuntime.NoEngine();
        }

        public int Status
        {
            get => throw CefRuntime.NoEngine();
            set => throw CefRuntime.NoEngine();
        }

        public string StatusText
        {
            get => throw CefRuntime.NoEngine();
            set => throw CefRuntime.NoEngine();
        }

        public void SetHeaderMap(NameValueCollection headerMap) => throw CefRuntime.NoEngine();
    }

    public sealed class CefCallback
    {
        private CefCallback()
        {
        }

        public void Continue() => throw CefRuntime.NoEngine();
    }

    public sealed class CefRequestCallback
    {
        private CefRequestCallback()
        {
        }
    }

    public sealed class CefResourceSkipCallback
    {
        private CefResourceSkipCallback()
        {
        }
    }

    public sealed class CefResourceReadCallback
    {
        private CefResourceReadCallback()
        {
        }

        public void Continue(int bytesRead) => throw CefRuntime.NoEngine();
    }

    public sealed class CefMenuModel
    {
        private CefMenuModel()
        {
        }

        public bool Clear() => throw CefRuntime.NoEngine();
    }

    public sealed class CefContextMenuParams
    {
        private CefContextMenuParams()
        {
        }
    }

    public sealed class CefScreenInfo
    {
        private CefScreenInfo()
        {
        }
    }

    public sealed class CefCursorInfo
    {
        private CefCursorInfo()
        {
        }
    }

    public abstract class CefAccessibilityHandler
    {
    }

    public abstract class CefCookieAccessFilter
    {
    }
}
