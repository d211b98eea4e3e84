using Xilium.CefGlue;
using System;
using System.Collections.Generic;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    /// <summary>
    /// Handles the requests and messages of a CEF browser.
    /// </summary>
    public interface ICefRequestHandler
    {
        /// <summary>
        /// Called on the browser process IO thread before a resource request is loaded. 
        /// To allow the resource to load normally return CefReturnValue.Continue. 
        /// To specify a modified URL return a Url in the 'url'. 
        /// To redirect the resource to a new URL return a Redirect.Url in 'url'. 
        /// Using any other CefRequestResult value will signal CEF that the request should be canceled.
        /// </summary>
        /// <param name="browser">The CEF browser object.</param>
        /// <param name="frame">The CEF frame object.</param>
        /// <param name="request">Information about the request to be loaded.</param>
        /// <param name="callback">Callback object used to asynchronously complete URL requests.</param>
        /// <returns>Request result.</returns>
        CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefRequestCallback callback);

        /// <summary>
        /// Called on the UI thread before browser navigation. 
        /// Return true to cancel the navigation or false to allow the navigation to proceed.
        /// </summary>
        /// <param name="browser">The CEF browser object.</param>
        /// <param name="frame">The CEF frame object.</param>
        /// <param name="request">Information about the request to be loaded.</param>
        /// <param name="isRedirect">True if the load is a result of a redirect.</param>
        /// <returns>False to allow navigation to proceed or true to cancel navigation.</returns>
        bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool isRedirect);

        /// <summary>
        /// Registers a handler for the messages exchanged between the app and the browser content.
        /// </summary>
        /// <param name="key">String key corresponding to the message exchanged between the app and client.</param>
        /// <param name="handler">Function handling the message. The function takes a message 
        /// dictionary object as input and returns true/false for whether the message is processed.
        /// </param>
        void RegisterHandler(string key, Func<Dictionary<string, string>, bool> handler);
    }
}
