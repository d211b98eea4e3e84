/*
 * Carries whether a load is running and whether back and forward navigation are possible. The
 * setters are private, so these values are fixed when the object is constructed.
 */
using System;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    public class LoadingStateChangeEventArgs : EventArgs
    {
        public Boolean IsLoading { get; private set; }
        public Boolean CanGoBack { get; private set; }
        public Boolean CanGoForward { get; private set; }

        public LoadingStateChangeEventArgs(Boolean isLoading, Boolean canGoBack, Boolean canGoForward)
        {
            IsLoading = isLoading;
            CanGoBack = canGoBack;
            CanGoForward = canGoForward;
        }
    }
}
