/*
 * Carries the CEF frame whose load began; only the constructor sets it.
 */
using System;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class LoadStartEventArgs : EventArgs
    {
        public CefFrame Frame { get; private set; }

        public LoadStartEventArgs(CefFrame frame)
        {
            Frame = frame;
        }
    }
}
