/*
 * Carries a loaded frame and its HTTP status code. Both are set only in the constructor and cannot
 * be changed afterwards.
 */
using System;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class LoadEndEventArgs : EventArgs
    {
        public Int32 HttpStatusCode { get; private set; }
        public CefFrame Frame { get; private set; }

        public LoadEndEventArgs(CefFrame frame, Int32 httpStatusCode)
        {
            Frame = frame;
            HttpStatusCode = httpStatusCode;
        }
    }
}
