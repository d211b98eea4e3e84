/*
 * Connects CEF's offscreen rendering to the delegate browser. View size, screen point conversion,
 * paint buffers and cursor changes are passed on. Accessibility, screen info, popups, accelerated
 * paint, scroll offsets and IME ranges are declined or ignored. The painted pixels reach the
 * delegate only through OnPaint.
 */
using System;
using System.Windows.Interop;
using Renravel.Common.Utility;
using Microsoft.Win32.SafeHandles;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class DelegatingCefRenderHandler : CefRenderHandler
    {
        private readonly ICefBrowser _delegateBrowser;

        public DelegatingCefRenderHandler(ICefBrowser delegateBrowser)
        {
            Guard.NullArgument(delegateBrowser, "delegateBrowser");

            _delegateBrowser = delegateBrowser;
        }

        protected override CefAccessibilityHandler GetAccessibilityHandler()
        {
            // Returning null gives CEF no accessibility handler for this browser.
            return null;
        }

        protected override bool GetRootScreenRect(CefBrowser browser, ref CefRectangle rect)
        {
            // The root screen is reported as the same rectangle as the view, so CEF treats the
            // view as the whole screen.
            return _delegateBrowser.GetViewRect(out rect);
        }

        protected override void GetViewRect(CefBrowser browser, out CefRectangle rect)
        {
            _delegateBrowser.GetViewRect(out rect);
        }

        protected override bool GetScreenPoint(CefBrowser browser, int viewX, int viewY, ref int screenX, ref int screenY)
        {
            return _delegateBrowser.GetScreenPoint(viewX, viewY, ref screenX, ref screenY);
        }

        protected override bool GetScreenInfo(CefBrowser browser, CefScreenInfo screenInfo)
        {
            // Returning false leaves the screen info as CEF has it, without changes from the
            // delegate.
            return false;
        }

        protected override void OnPopupShow(CefBrowser browser, bool show)
        {
        }

        protected override void OnPopupSize(CefBrowser browser, CefRectangle rect)
        {
        }

        protected override void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRectangles, IntPtr buffer, Int32 width, Int32 height)
        {
            // The buffer pointer is only passed on; CEF owns the memory behind it.
            _delegateBrowser.OnPaint(type, dirtyRectangles, buffer, width, height);
        }

        protected override void OnAcceleratedPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr sharedHandle)
        {
        }

        protected override void OnCursorChange(CefBrowser browser, IntPtr cursorHandle, CefCursorType type, CefCursorInfo customCursorInfo)
        {
            // Passing false for ownsHandle means disposing the SafeFileHandle does not close CEF's
            // cursor handle. CursorInteropHelper then wraps that handle as a WPF Cursor.
            var cursor = CursorInteropHelper.Create(new SafeFileHandle(cursorHandle, false));
            _delegateBrowser.OnCursorChange(cursor);
        }

        protected override void OnScrollOffsetChanged(CefBrowser browser, double xCoordinate, double yCoordinate)
        {
        }

        protected override void OnImeCompositionRangeChanged(CefBrowser browser, CefRange selectedRange, CefRectangle[] characterBounds)
        {
        }
    }
}
