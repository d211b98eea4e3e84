/*
 * Attaching a RequestNavigateEventConnector to a Hyperlink subscribes one shared handler. That
 * handler wraps the requested Uri in RequestNavigateConnectorEventArgs and passes it to the
 * connector attached to the sender.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Provides extensions for handling events on the <see cref="Hyperlink"/> control.
	/// </summary>
	public static class HyperlinkMonitor
	{
		#region RequestNavigateConnector

		public static readonly DependencyProperty RequestNavigateConnectorProperty =
			DependencyProperty.RegisterAttached("RequestNavigateConnector", typeof(RequestNavigateEventConnector), typeof(HyperlinkMonitor),
			new FrameworkPropertyMetadata(OnRequestNavigateConnectorChanged));

		private static RequestNavigateEventConnector GetRequestNavigateConnector(Hyperlink hyperlink)
		{
			return (RequestNavigateEventConnector)hyperlink.GetValue(RequestNavigateConnectorProperty);
		}

		public static void SetRequestNavigateConnector(Hyperlink hyperlink, RequestNavigateEventConnector value)
		{
			hyperlink.SetValue(RequestNavigateConnectorProperty, value);
		}

		private static void OnRequestNavigateConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			Hyperlink hyperlink = (Hyperlink)target;
			// The handler is added with handledEventsToo, and adding before removing means that
			// replacing one connector with another leaves one subscription in place.
			if (e.NewValue != null)
			{
				hyperlink.AddHandler(Hyperlink.RequestNavigateEvent, RequestNavigateHandler, true);
			}

			if (e.OldValue != null)
			{
				hyperlink.RemoveHandler(Hyperlink.RequestNavigateEvent, RequestNavigateHandler);
			}
		}

		private static readonly RequestNavigateEventHandler RequestNavigateHandler = new RequestNavigateEventHandler(OnRequestNavigate);

		private static void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Hyperlink link = (Hyperlink)sender;
			RequestNavigateConnectorEventArgs eventArgs = new RequestNavigateConnectorEventArgs(e.Uri);
			RequestNavigateEventConnector connector = GetRequestNavigateConnector(link);
			// The event is marked handled only when a connector is attached, so later handlers on
			// the route see it as handled; without a connector the event passes on untouched.
			if (connector != null)
			{
				connector.ExecuteHandler(eventArgs);
				e.Handled = true;
			}
		}

		#endregion
	}

	public class RequestNavigateEventConnector : ViewEventConnector<RequestNavigateConnectorEventArgs>
	{
		public RequestNavigateEventConnector(Action<RequestNavigateConnectorEventArgs> executeHandler) :
			base(executeHandler)
		{

		}
	}

	public class RequestNavigateConnectorEventArgs
	{
		public RequestNavigateConnectorEventArgs(Uri uri)
		{
			Uri = uri;
		}

		public Uri Uri { get; }
	}
}
