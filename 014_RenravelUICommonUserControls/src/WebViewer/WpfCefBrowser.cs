using Renravel.Common.Extension;
using Renravel.Common.Utility;


using System;
using System.Collections.Concurrent;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Xilium.CefGlue;


namespace Renravel.UI.Common.UserControls.WebViewer
{
    /// <summary>
    /// Provides a managed .NET wrapper around a Cef browser instance.
    /// </summary>
    public class WpfCefBrowser : ICefBrowser, IDisposable
    {
        /// <summary>
        /// Filled by the paint path and drained in one batch on the UI thread inside
        /// UpdateBrowserWriteableBitmapImage.
        /// </summary>
        private readonly ConcurrentQueue<CefRectangle> _pendingRects = new ConcurrentQueue<CefRectangle>();
        private CefBrowser _cefBrowser;
        /// <summary>
        /// The size is stored as whole numbers, truncated in SetSize, and read by GetViewRect,
        /// OnPaint and BrowserSize.
        /// </summary>
        private decimal _browserScreenHeight;
        private CefBrowserHost _cefBrowserHost;
        private WriteableBitmap _browserWriteableBitmapImage;
        private bool _isClearBrowserBuffers;
        private decimal _browserScreenWidth;
        private DelegatingCefClient _cefClient;
        private WpfCefBrowserHostControl _cefBrowserHostControl;
        private bool _isImageBufferUpdatePending;
        private Image _browserPageImage;

        /// <summary>
        /// The event raised when the Size of the browser changes, for example browsing to a new
        /// page with a different size.
        /// </summary>
        public event EventHandler BrowserSizeUpdated;

        /// <summary>
        /// The event raised when the image buffer used by the WPF image of the whole browser is
        /// updated -- all or part of the browser was re-painted.
        /// </summary>
        public event EventHandler ImageBufferUpdated;

        /// <summary>
        /// The event raised when the browser has successfully loaded the page.
        /// </summary>
        public event EventHandler<LoadEndEventArgs> LoadEnd;

        /// <summary>
        /// The event raised when there is a problem loading the browser.
        /// </summary>
        public event EventHandler<LoadErrorEventArgs> LoadError;

        /// <summary>
        /// The event raised when the browser has begun or finished loading. A browser has multiple
        /// Frames. When any frame commits a new URL, the browser will notify that it is no longer
        /// loading and can go back or forward.
        /// </summary>
        public event EventHandler<LoadingStateChangeEventArgs> LoadingStateChange;

        /// <summary>
        /// The event raised when the browser begins to load a delayed page. It is not raised for
        /// hashed navigation like Angular.
        /// </summary>
        public event EventHandler<LoadStartEventArgs> LoadStart;

        /// <summary>
        /// Required by the callback overload of ExecuteJavaScript.
        /// </summary>
        private ICefRequestHandler _requestHandler;

        public ICefRequestHandler RequestHandler
        {
            get => _requestHandler;
            set => _requestHandler = value;
        }

        /// <summary>
        /// Gets the size of the Cef browser.
        /// </summary>
        /// <value>The size of the current browser.</value>
        public Size BrowserSize =>
    new Size((double)_browserScreenWidth, (double)_browserScreenHeight);

        /// <summary>
        /// Define what will happen when the element locator is called
        /// </summary>
        public Action<string> ElementLocatorCallbackAction
        {
            get => _cefBrowserHostControl.ElementLocatorCallbackAction;
            set => _cefBrowserHostControl.ElementLocatorCallbackAction = value;
        }

        /// <summary>
        /// provide script generation mechanism
        /// </summary>
        public Func<Point, string> ElementLocatorScriptGenerator
        {
            get => _cefBrowserHostControl.ElementLocatorScriptGenerator;
            set => _cefBrowserHostControl.ElementLocatorScriptGenerator = value;
        }

        /// <summary>
        /// Gets the browser's WPF Image control.
        /// </summary>
        public Image BrowserPageImage => _browserPageImage;

        /// <summary>
        /// Gets a value indicating whether this instance is loading.
        /// </summary>
        /// <value><c>true</c> if this instance is loading; otherwise, <c>false</c>.</value>
        public bool IsLoading { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
        public bool IsInitialized => _cefBrowserHost != null;

        /// <summary>
        /// Initializes the <see cref="WpfCefBrowser"/> class.
        /// </summary>
        /// <exception cref="CefRuntimeException">Thrown when initialization of Cef failed.</exception>
        static WpfCefBrowser()
        {
            CefRuntime.Load();
            var mainArgs = new CefMainArgs(new string[] { });
            var app = new WpfCefApp();
            Guard.State(CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero) != -1, "CEF runtime failed to initialize");

            // Windowless rendering is needed for SetAsWindowless in HostCreated. With the
            // multi-threaded message loop, CEF callbacks arrive off the UI thread, which is why
            // handlers marshal through SafeInvoke. A free debugging port is chosen each time the
            // process starts.
            var settings = new CefSettings
            {
                BrowserSubprocessPath = "RenravelHelper.exe",
                WindowlessRenderingEnabled = true,
                MultiThreadedMessageLoop = true,
                NoSandbox = true,
                RemoteDebuggingPort = TcpUtil.FindNextFreeTcpPort(),
                LogSeverity = CefLogSeverity.Disable,
                BackgroundColor = new CefColor(0, 0, 0, 0)
            };

            // Runs once per AppDomain, before any browser is created and before the scheme factory
            // is registered.
            CefRuntime.Initialize(mainArgs, settings, app, IntPtr.Zero);

            // The scheme name must match the one added in WpfCefApp.OnRegisterCustomSchemes and
            // the one used in ExecuteJavaScript's callback URL.
            CefRuntime.RegisterSchemeHandlerFactory("renravel", string.Empty, new AppSchemeHandlerFactory());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WpfCefBrowser"/> class.
        /// </summary>
        /// <param name="hostControl">The host control.</param>
        public WpfCefBrowser(Control hostControl)
        {
            // The ElementLocator properties forward to this object, so they cannot be used after
            // Dispose sets it to null.
            _cefBrowserHostControl = new WpfCefBrowserHostControl(this, hostControl);

            // Placeholder source until the first matching paint installs the WriteableBitmap.
            // Top-left alignment with no stretch keeps image pixels aligned with the view
            // coordinates reported by GetViewRect.
            _browserPageImage = new Image()
            { Focusable = false, Source = new BitmapImage(), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Stretch = Stretch.None };
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting
        /// unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Forward to LoadError event after the browser asynchronous call it.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="errorText">The error text.</param>
        /// <param name="failedUrl">The failed URL.</param>
        void ICefBrowser.OnLoadError(CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl) => OnLoadError(new LoadErrorEventArgs(frame, errorCode, errorText, failedUrl));

        /// <summary>
        /// Forward to CefBrowserHostControl.Cursor
        /// </summary>
        /// <param name="cursor">The new cursor.</param>
        void ICefBrowser.OnCursorChange(Cursor cursor) =>
            _cefBrowserHostControl.Cursor = cursor;

        /// <summary>
        /// Forward to LoadEnd event after the browser is done loading.
        /// </summary>
        /// <param name="frame">The frame that loaded.</param>
        /// <param name="httpStatusCode">The HTTP status coded returned after loading.</param>
        void ICefBrowser.OnLoadEnd(CefFrame frame, int httpStatusCode)
        {
            // Only a finished main-frame load with a non-negative status clears IsLoading. The
            // initial about:blank from HostCreated is filtered out, so it never raises LoadEnd.
            if (!frame.IsMain || frame.Url == "about:blank" || httpStatusCode < 0)
            {
                return;
            }

            IsLoading = false;

            OnLoadEnd(new LoadEndEventArgs(frame, httpStatusCode));
        }

        /// <summary>
        /// Forward to LoadingStateChange event.
        /// </summary>
        /// <param name="isLoading">if set to <c>true</c> the page is currently loading.</param>
        /// <param name="canGoBack">if set to <c>true</c> [can go back].</param>
        /// <param name="canGoForward">if set to <c>true</c> [can go forward].</param>
        void ICefBrowser.OnLoadingStateChange(bool isLoading, bool canGoBack, bool canGoForward) => OnLoadingStateChange(new LoadingStateChangeEventArgs(isLoading, canGoBack, canGoForward));

        /// <summary>
        /// Forward to LoadStart event when the browser first start loading.
        /// </summary>
        /// <param name="frame">The frame.</param>
        void ICefBrowser.OnLoadStart(CefFrame frame)
        {
            // Hash-only navigations and the initial about:blank do not set IsLoading or raise
            // LoadStart.
            if (!frame.IsMain || frame.Url == "about:blank" || frame.Url.IndexOf('#') >= 0)
            {
                // just ignore the silly requests from the Chrome "browser"
                return;
            }

            IsLoading = true;

            OnLoadStart(new LoadStartEventArgs(frame));
        }

        /// <summary>
        /// Forward to the CefBrowserHostControl PointToScreen.
        /// </summary>
        /// <param name="viewX">The view x.</param>
        /// <param name="viewY">The view y.</param>
        /// <param name="screenX">The screen x.</param>
        /// <param name="screenY">The screen y.</param>
        /// <returns><c>true</c> if the call was completed; otherwise <c>false</c>.</returns>
        bool ICefBrowser.GetScreenPoint(int viewX, int viewY, ref int screenX, ref int screenY)
        {
            // If the host control is gone or PointToScreen throws, (0,0) is returned and the
            // method still reports true.
            Point point = new Point();

            // WpfCefBrowser is running on a different thread than the hostcontrol
            _cefBrowserHostControl.SafeInvoke(DispatcherPriority.Normal, () =>
            {
                // calling outside WPF cause the single thread model implemented by WPF to crash...
                // i.e. "The calling thread cannot access this object because a different thread own it"
                // use Dispatcher invoke to workaround/shut up this error...
                var viewPoint = new Point(viewX, viewY);
                // screenX/screenY are read after SafeInvoke returns, so this relies on SafeInvoke
                // running the delegate before returning.
                if (_cefBrowserHostControl != null)
                {
                    try
                    {
                        point = _cefBrowserHostControl.PointToScreen(viewPoint);
                    }
                    catch (NullReferenceException)
                    {
                    }
                }
            });

            // Casting truncates fractional device coordinates. For example, 120.7 becomes 120.
            screenX = (int)point.X;
            screenY = (int)point.Y;

            return true;
        }

        /// <summary>
        /// Forward to clear the browser context menu when it is showing
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="state">The state.</param>
        /// <param name="model">The model.</param>
        void ICefBrowser.OnBeforeContextMenu(CefFrame frame, CefContextMenuParams state, CefMenuModel model) =>
            // clear it...remove ALL menu actions include the hosting via Managed
            model.Clear();

        /// <summary>
        /// Forward to the get the view screen rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <returns><c>true</c> if the call was completed; otherwise <c>false</c>.</returns>
        bool ICefBrowser.GetViewRect(out CefRectangle rectangle)
        {
            // The rectangle is always at the origin and sized by the last SetSize, so it is 0×0
            // before SetSize is called.
            rectangle = new CefRectangle
            {
                X = 0,
                Y = 0,
                Width = (int)_browserScreenWidth,
                Height = (int)_browserScreenHeight
            };
            return true;
        }

        /// <summary>
        /// Forward to address change event when browser is navigating to a new URL.
        /// </summary>
        /// <param name="frame">The frame the new address is being requested on.</param>
        /// <param name="newUrl">The new address being requested.</param>
        /// <remarks>
        /// No support for forwarding to the host of this library this event in this class. It was
        /// left as a stub to provide code visibility to this capability in the wrapped Xilium code.
        /// </remarks>
        void ICefBrowser.OnAddressChange(CefFrame frame, string newUrl)
        {
        }

        /// <summary>
        /// Forward to the state of CefHost when the CefBrowser is created.
        /// </summary>
        /// <param name="browser">The browser that was created.</param>
        void ICefBrowser.OnAfterCreated(CefBrowser browser)
        {
            int localBrowserHeight = 0;
            int localBrowserWidth = 0;
            bool isAbort = false;

            // ALL EXTERNAL CALL to Cef object must be on the STA same threading model or it will
            // crash with a Microsoft.Runtime.InteropServices.COMException! this was learned the
            // hard way through trial & error
            //
            // Where this external call can be off too early, at any time acquisition of the page,
            // the code must be placed on the UI Dispatcher. Otherwise, a strange MSVC++ exception
            // will be cast out.
            _cefBrowserHostControl.SafeInvoke(DispatcherPriority.Normal, () =>
            {
                {
                    // ignore the chrome "browser"
                    if (_cefBrowser != null)
                    {
                        // eat this call in on our host implementation - the WIN32 hosting object did this
                        isAbort = true;
                        return;
                    }

                    _cefBrowser = browser;

                    // Cache the host of this browser.
                    _cefBrowserHost = _cefBrowser.GetHost();

                    // Attach to the event handlers to facilitate the wrapping of its events; we need
                    // this to wire in the mouse and char events on the WPF control hosting this object
                    _cefBrowserHostControl.AttachEventHandlers(_cefBrowserHost);
                    // The size is copied inside the UI-thread delegate so the check below sees the
                    // values current at creation.
                    localBrowserWidth = (int)_browserScreenWidth;
                    localBrowserHeight = (int)_browserScreenHeight;
                }
            });

            if (isAbort)
            {
                return;
            }

            // Resizes only if SetSize already gave a positive size. Otherwise SetSize calls
            // WasResized itself, because the host is set by now.
            if (localBrowserWidth > 0 && localBrowserHeight > 0)
            {
                // This will invoke the OnPaint Cef event back to update the internal instance of a
                // WriteableBitmap
                _cefBrowserHost.WasResized();
            }
        }

        /// <summary>
        /// Support forwarding javascript console messages to the host just like the Chrome browser.
        /// console debugging
        /// </summary>
        /// <param name="message">The message in the javascript console.</param>
        /// <param name="level">The Chromium logging level.</param>
        /// <param name="source">The source that triggered the message.</param>
        /// <param name="line">The line number in the source code that triggered the message.</param>
        /// <returns><c>true</c> if the message was handled by the host; otherwise <c>false</c>.</returns>
        bool ICefBrowser.OnConsoleMessage(string message, CefLogSeverity level, string source, int line)
        {
            return false;
        }

        /// <summary>
        /// Forward to paint to the UI when the Cef browser is asynchronous updated.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="dirtyRects">The dirty rects.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <remarks>
        /// Each element is painted separately but the frame is atomically rendered
        /// </remarks>
        void ICefBrowser.OnPaint(CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height)
        {
            // Popup widget paints are ignored, and only the main view is drawn into the bitmap.
            if (type != CefPaintElementType.View)
            {
                return;
            }

            // There is a special situation when the browser is resizing into a new size and it has
            // requested a repaint with a stale second repaint event request with the old size. This
            // could lead to an empty area left on the display updated with incorrect information.
            // Only render if the size renders matches our current Size in such a case.
            if (_isClearBrowserBuffers && (width != _browserScreenWidth || height != _browserScreenHeight))
            {
                return;
            }

            // WpfCefBrowser is running on a different thread than the hostcontrol
            _cefBrowserHostControl?.SafeInvoke(DispatcherPriority.Render, () =>
            {
                // This happens only when the browser Size is changed during the OnPaint from a
                // different thread than CefBrowser i.e. WPF thread due to user or programmatic
                // reasons. Only occurs during resize because the current code basis do not support
                // changing screen dimensions after first initialization (a Cef shortcoming).
                if (_isClearBrowserBuffers)
                {
                    if (width != _browserScreenWidth || height != _browserScreenHeight)
                    {
                        // This repaint is stale and on abort
                        return;
                    }
                }

                // when the change is really for Image is really done for the image, need to reset things
                if (_isClearBrowserBuffers)
                {
                    // The bitmap is rebuilt only on the UI thread, on the first paint whose size
                    // matches the last SetSize. Bgr32 is 4 bytes per pixel, matching stride =
                    // width * 4 in UpdateBrowserWriteableBitmapImage. At 96 DPI each bitmap pixel
                    // equals one WPF unit.
                    _browserWriteableBitmapImage = new WriteableBitmap((int)_browserScreenWidth, (int)_browserScreenHeight, 96.0, 96.0, PixelFormats.Bgr32, null);
                    _browserPageImage.Source = _browserWriteableBitmapImage;
                    RenderOptions.SetBitmapScalingMode(_browserPageImage, BitmapScalingMode.HighQuality);
                    // Raised on the UI thread after the new bitmap is in place but before any
                    // pixels are written to it.
                    OnBrowserSizeUpdated();

                    // make sure it won't do it again...this boolean is acting too like a mini state
                    _isClearBrowserBuffers = false;
                }

                // Stays null until the first resize-driven paint, so paints before any SetSize are
                // discarded.
                if (_browserWriteableBitmapImage != null)
                {
                    UpdateBrowserWriteableBitmapImage(_browserWriteableBitmapImage, width, height, dirtyRects, buffer);
                }
            });
        }

        /// <summary>
        /// Forward to set the status message.
        /// </summary>
        /// <param name="text">The status message.</param>
        void ICefBrowser.OnStatusMessage(string text)
        {
        }

        /// <summary>
        /// Forward to the title (if setup on the HostControl) that was changed while navigating the
        /// Cef browser.
        /// </summary>
        /// <param name="title">The title.</param>
        void ICefBrowser.OnTitleChange(string title)
        {
        }

        /// <summary>
        /// Forward to the tooltip message ...
        /// </summary>
        /// <param name="text">The tooltip message.</param>
        /// <returns></returns>
        /// <remarks>
        /// It is not forwarded to a subscriber/the host - amusing unused & irrelevant for what is being solved... 
        /// </remarks>
        bool ICefBrowser.OnTooltip(string text) => false;

        /// <summary>
        /// Shows the Chrome developer tools dialog box.
        /// </summary>
        public void ShowDevTools()
        {
            if (_cefBrowserHost == null)
            {
                return;
            }

            // DevTools needs an initialized host and a parent window, and otherwise returns
            // silently.
            Window localParentWindow = _cefBrowserHostControl.ParentWindow;

            if (localParentWindow == null)
            {
                return;
            }

            var windowHandle = new WindowInteropHelper(localParentWindow).Handle;
            CefWindowInfo windowInfo = CefWindowInfo.Create();
            windowInfo.SetAsPopup(windowHandle, "DevTools");
            // This passes the page browser's client, so OnAfterCreated fires for the DevTools
            // browser and is ignored there.
            _cefBrowserHost.ShowDevTools(windowInfo, _cefBrowserHost.GetClient(), new CefBrowserSettings(), new CefPoint());
        }

        /// <summary>
        /// Executes the java script.
        /// </summary>
        /// <param name="script">The script.</param>
        public void ExecuteJavaScript(string script)
        {
            _cefBrowser?.GetMainFrame().ExecuteJavaScript(script, null, 0);
        }

        /// <summary>
        /// Executes the JavaScript script with anwser.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <param name="callback">The callback.</param>
        public void ExecuteJavaScript(string script, Action<string> callback)
        {
            // Without a browser or a RequestHandler nothing runs and callback is never invoked.
            if (_cefBrowser != null && RequestHandler != null)
            {
                string key = Convert.ToString(DateTime.Now.Ticks);
                // The caller's script runs inside eval within a try/catch, so a throwing script
                // reports "undefined" instead of aborting. Single quotes are escaped because the
                // script sits in a single-quoted eval string, and the doubled braces are
                // interpolation escapes. For example, document.title becomes
                // eval('try{document.title}catch($exp){}'). The result is passed through escape()
                // and sent as the value of a synchronous XHR to the renravel scheme, tagged with
                // the key.
                string innerScript = $"var $xhr = new XMLHttpRequest();" +
                                     $"$xhr.open(\"GET\",\"renravel:///callback?key={key}&value=\" + escape(eval('try{{{script.Replace("'", "\\'")}}}catch($exp){{}}')),false);" +
                                     "try{$xhr.send();}catch($exp){}";
                // The handler is registered under the same key the script puts in the callback
                // URL, and callback receives that request's "value".
                RequestHandler.RegisterHandler(key, request =>
                {
                    callback(request["value"]);
                    return false;
                });
                ExecuteJavaScript(innerScript);
            }
        }

        /// <summary>
        /// Navigates to the specified documentUrl.
        /// </summary>
        /// <param name="documentUrl">Document URL of the web page to navigate to.</param>
        public void Navigate(string documentUrl)
        {
            // This is where the handshake is begun with the Cef Browser.
            if (_cefBrowser == null)
            {
                return;
            }

            // Only leading whitespace is removed, and the URL is otherwise passed unchanged.
            documentUrl = documentUrl.TrimStart();

            _cefBrowser.GetMainFrame().LoadUrl(documentUrl);
        }

        /// <summary>
        /// Sets the size of the Cef view for the browser.
        /// </summary>
        /// <param name="newSize">The new size.</param>
        public void SetSize(Size newSize)
        {
            double width = newSize.Width;
            double height = newSize.Height;

            // Compares truncated sizes. For example, 800.6×600.2 against an 800×600 bitmap is no
            // change, so no repaint is forced. Bitmap Width equals its pixel width because it is
            // created at 96 DPI.
            if (_browserWriteableBitmapImage == null || (int)_browserWriteableBitmapImage.Width != (int)width || (int)_browserWriteableBitmapImage.Height != (int)height)
            {
                _browserScreenWidth = (int)width;
                _browserScreenHeight = (int)height;
                // Tells OnPaint to drop frames of the old size and to rebuild the bitmap on the
                // first frame of the new size.
                _isClearBrowserBuffers = true;

                // Before OnAfterCreated the host is null, and the stored size is applied there
                // instead.
                _cefBrowserHost?.WasResized();
            }
        }

        /// <summary>
        /// Attempts to initialize a Cef browser on a software renderer hosted in a window.
        /// </summary>
        /// <returns>True if the Cef browser has been successfully initialized.</returns>
        public bool CreateSoftwareRendered() => HostCreated();

        /// <summary>
        /// Attempts to initialize a Cef browser using hardware acceleration hosted in a Popup window.
        /// </summary>
        /// <returns>True if the Cef browser has been successfully initialized.</returns>
        public bool CreateHardwareRenderedPopup() => HostCreated(null, false);

        /// <summary>
        /// Loads the specified content.
        /// </summary>
        /// <param name="content">The content.</param>
        public void Load(string content)
        {
            _cefBrowser.GetMainFrame().LoadUrl(content);
        }

        #region PROTECTED EVENT RAISER - HELPER METHODS TO KEEP THIS CLASS LIKE BEING THE CONTROL

        /// <summary>
        /// Raises the image buffer updated event.
        /// </summary>
        protected virtual void OnImageBufferUpdated()
        {
            ImageBufferUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the browser size updated event.
        /// </summary>
        protected virtual void OnBrowserSizeUpdated()
        {
            BrowserSizeUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the Dispose event.
        /// </summary>
        /// <param name="disposing">Indicates whether or not disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only managed cleanup happens here, and there is no finalizer, so disposing false
            // comes only from a subclass.
            if (!disposing)
            {
                return;
            }

            if (BrowserPageImage != null)
            {
                BrowserPageImage.Source = null;
                _browserPageImage = null;
            }

            _browserWriteableBitmapImage = null;

            // Important -- this will TeardDown the CefBrowser.
            if (_cefBrowserHostControl != null)
            {
                // The host control is disposed before the CEF host closes.
                _cefBrowserHostControl.Dispose();
                _cefBrowserHostControl = null;
            }

            if (_cefBrowserHost != null)
            {
                // Passing false requests a normal close, letting page unload handlers run, rather
                // than forcing it.
                _cefBrowserHost.CloseBrowser(false);
                _cefBrowserHost.Dispose();
                _cefBrowserHost = null;
            }

            if (_cefBrowser == null)
            {
                return;
            }

            _cefBrowser.Dispose();
            _cefBrowser = null;
        }

        /// <summary>
        /// Raises the LoadStart event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="LoadStartEventArgs"/> instance containing the event data.</param>
        protected virtual void OnLoadStart(LoadStartEventArgs eventArgs)
        {
            LoadStart?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Raises the LoadEnd event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="LoadEndEventArgs"/> instance containing the event data.</param>
        protected virtual void OnLoadEnd(LoadEndEventArgs eventArgs)
        {
            LoadEnd?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Raises the LoadingStateChange event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="LoadingStateChangeEventArgs"/> instance containing the event data.</param>
        protected virtual void OnLoadingStateChange(LoadingStateChangeEventArgs eventArgs)
        {
            LoadingStateChange?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Raises the LoadError event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="LoadErrorEventArgs"/> instance containing the
        /// event data.</param>
        protected virtual void OnLoadError(LoadErrorEventArgs eventArgs) => LoadError?.Invoke(this, eventArgs);

        #endregion PROTECTED EVENT RAISER - HELPER METHODS TO KEEP THIS CLASS LIKE BEING THE CONTROL

        /// <summary>
        /// Create a browser.
        /// </summary>
        /// <param name="url">Url to be loaded.</param>
        /// <param name="softwareRendered">
        /// Indicate whether to use a software rendered (true) or hardware rendered popup (false) host.
        /// </param>
        /// <returns>True if the browser was successfully created.</returns>
        private bool HostCreated(string url = null, bool softwareRendered = true)
        {
            // Returns false when the control is not in a window. True only means creation was
            // requested: _cefBrowser is set later in OnAfterCreated, and Navigate is ignored until
            // then.
            Window parentWindow = _cefBrowserHostControl.ParentWindow;

            if (parentWindow == null)
            {
                return false;
            }

            var windowHandle = new WindowInteropHelper(parentWindow).Handle;

            CefWindowInfo windowInfo = CefWindowInfo.Create();

            if (softwareRendered)
            {
                windowInfo.SetAsWindowless(windowHandle, false);
            }
            else
            {
                windowInfo.SetAsPopup(windowHandle, "Full Preview");
            }

            var cefBrowserSettings = new CefBrowserSettings() { FileAccessFromFileUrls = CefState.Enabled };

            // Pass a delegating client in to the browser host so that we only have to implement one client handler
            _cefClient = new DelegatingCefClient(this);

            // An empty url loads about:blank, which the load handlers filter out.
            CefBrowserHost.CreateBrowser(windowInfo, _cefClient, cefBrowserSettings, string.IsNullOrEmpty(url) ? "about:blank" : url, null, null);

            return true;
        }

        /// <summary>
        /// Updates the browser writeable bitmap image.
        /// </summary>
        /// <param name="TargetWriteableBitmap">The target writeable bitmap.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="dirtyRects">The dirty rectangles.</param>
        /// <param name="buffer">The buffer.</param>
        private void UpdateBrowserWriteableBitmapImage(WriteableBitmap TargetWriteableBitmap, int width, int height, CefRectangle[] dirtyRects, IntPtr buffer)
        {
            // For width 800 the stride is 3,200 bytes, and an 800×600 frame is 1,920,000 bytes.
            int stride = width * 4;
            int bufferSize = stride * height;

            // A zero dimension returns before anything is queued, so no write uses an empty
            // buffer.
            if (width == 0 || height == 0)
            {
                // We have a zero size picture. The UI thread is likely still way behind the render
                // frame, this keeps the image from doing the write with an invalid buffer.
                return;
            }

            // PixelWrite occurs on the UI thread
            foreach (CefRectangle rect in dirtyRects)
            {
                _pendingRects.Enqueue(rect);
            }

            // Prevent the UI thread from getting too far behind the rendering thread due to queue
            // flooding.
            if (!_isImageBufferUpdatePending)
            {
                _isImageBufferUpdatePending = true;

                // The pixel write is to be run on the UI thread, so the OnPaint call is
                // forwarded to it here
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Combine all the pending rects into a single Rect to minimize writes.
                        var unionRect = new Rect();
                        // Folds every queued dirty rectangle into one bounding box, so one
                        // WritePixels call covers them all. For example, (0,0,100,50) and
                        // (200,100,50,50) become (0,0,250,150). Extra pixels inside the box are
                        // copied from the same current frame.
                        while (_pendingRects.TryDequeue(out var rect))
                        {
                            unionRect.Union(new Rect(rect.X, rect.Y, rect.Width, rect.Height));
                        }

                        if (unionRect.Width <= 0 || unionRect.Height <= 0)
                        {
                            // Union didn't produce anything so don't write it
                            return;
                        }

                        var updateRect = new Int32Rect((int)unionRect.X, (int)unionRect.Y, (int)unionRect.Width, (int)unionRect.Height);

                        // The buffer always holds the whole frame, so updateRect serves both as
                        // the source region and as the destination offset. bufferSize is the full
                        // frame size, not the size of the region.
                        TargetWriteableBitmap.WritePixels(updateRect, buffer, bufferSize, stride, updateRect.X, updateRect.Y);
                        OnImageBufferUpdated();
                    }
                    finally
                    {
                        // Reset in finally so that a failed write does not leave every later paint
                        // stuck behind the flag.
                        _isImageBufferUpdatePending = false;
                    }
                }, DispatcherPriority.Normal);
            }
        }

        private class WpfCefApp : CefApp
        {
            protected override void OnRegisterCustomSchemes(CefSchemeRegistrar registrar)
            {
                // Local and CspBypassing let page scripts reach the callback URL regardless of the
                // page's content security policy. The name must match the factory registered in
                // the static constructor.
                registrar.AddCustomScheme("renravel", CefSchemeOptions.Local | CefSchemeOptions.CspBypassing);
            }

            protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
            {
                // An empty processType means the browser process, so these switches apply only
                // there.
                if (string.IsNullOrEmpty(processType))
                {
                    commandLine.AppendSwitch("disable-gpu");
                    commandLine.AppendSwitch("disable-gpu-compositing");
                    commandLine.AppendSwitch("disable-web-security");
                    commandLine.AppendSwitch("allow-file-access-from-files");
                }
            }
        }
    }
}
