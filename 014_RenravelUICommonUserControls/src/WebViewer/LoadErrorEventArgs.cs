/*
 * Passes a failed CEF load to event handlers: the frame, CEF's error code and text, and the URL
 * that failed. The setters are private, so the constructor fixes all four values.
 */
using System;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class LoadErrorEventArgs : EventArgs
    {
        public CefFrame Frame { get; private set; }
        public CefErrorCode ErrorCode { get; private set; }
        public String ErrorText { get; private set; }
        public String FailedUrl { get; private set; }

        public LoadErrorEventArgs(CefFrame frame, CefErrorCode errorCode, String errorText, String failedUrl)
        {
            Frame = frame;
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }
    }
}
