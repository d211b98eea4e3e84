/*
 * Attached properties that let bindings drive a WebBrowser. BindableSource turns a bound string
 * into the browser's Source. RefreshConnector gives a view model's ViewActionConnector a handler
 * that refreshes the browser. Both callbacks cast the target to WebBrowser and throw
 * InvalidCastException for any other type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// Based on the CSP blog:
    /// http://blogs.msdn.com/b/prism/archive/2009/12/24/wpf-pack-websitecontent-toolkit.aspx
    /// </summary>
    public static class WebBrowserUtilities
    {
        // BindableSource

        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserUtilities), new FrameworkPropertyMetadata(OnBindableSourcePropertyChanged));

        public static string GetBindableSource(WebBrowser browser)
        {
            return (string)browser.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(WebBrowser browser, string value)
        {
            browser.SetValue(BindableSourceProperty, value);
        }

        public static void OnBindableSourcePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var browser = (WebBrowser)target;
            string url = e.NewValue as string;
            // A null or empty string clears Source. Any other string goes through new Uri(string),
            // which needs an absolute URI, so a relative string such as page.html throws
            // UriFormatException.
            browser.Source = !String.IsNullOrEmpty(url) ? new Uri(url) : null;
        }

        // RefreshConnector

        public static readonly DependencyProperty RefreshConnectorProperty =
            DependencyProperty.RegisterAttached("RefreshConnector", typeof(ViewActionConnector), typeof(WebBrowserUtilities), new FrameworkPropertyMetadata(OnRefreshConnectorChanged));

        public static ViewActionConnector GetRefreshConnector(WebBrowser browser)
        {
            return (ViewActionConnector)browser.GetValue(RefreshConnectorProperty);
        }

        public static void SetRefreshConnector(WebBrowser browser, ViewActionConnector value)
        {
            browser.SetValue(RefreshConnectorProperty, value);
        }

        private static void OnRefreshConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var browser = (WebBrowser)target;

            var oldConnector = e.OldValue as ViewActionConnector;
            if (oldConnector != null)
            {
                // Nulling the old connector's handler stops it from refreshing this browser. The
                // base class callback then discards any request still pending on that connector.
                oldConnector.SetExecuteHandler(null);
            }

            var newConnector = e.NewValue as ViewActionConnector;
            if (newConnector != null)
            {
                // SetExecuteHandler is used instead of a plain assignment because it also
                // schedules the replay of any pending refresh request.
                newConnector.SetExecuteHandler(delegate { browser.Refresh(); });
            }
        }
    }
}
