/*
 * Forwards the DropDownClosed event of a HeaderedPopupItemsControl to the ViewEventConnector
 * attached to it, through one static handler shared by all such controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Controls;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Provides extensions for handling events on the 
	/// <see cref="EvneVex.UI.Controls.HeaderedPopupItemsControl"/>.
	/// </summary>
	public static class HeaderedPopupItemsControlMonitor
	{
		#region PopupClosedConnector

		public static readonly DependencyProperty PopupClosedConnectorProperty =
			DependencyProperty.RegisterAttached("PopupClosedConnector", typeof(ViewEventConnector), typeof(HeaderedPopupItemsControlMonitor),
			new FrameworkPropertyMetadata(OnPopupClosedConnectorChanged));

		private static ViewEventConnector GetPopupClosedConnector(HeaderedPopupItemsControl itemsControl)
		{
			return (ViewEventConnector)itemsControl.GetValue(PopupClosedConnectorProperty);
		}

		public static void SetPopupClosedConnector(HeaderedPopupItemsControl itemsControl, ViewEventConnector value)
		{
			itemsControl.SetValue(PopupClosedConnectorProperty, value);
		}

		private static void OnPopupClosedConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			HeaderedPopupItemsControl itemsControl = (HeaderedPopupItemsControl)target;
			// The handler is added before the old one is removed, so when one connector replaces
			// another the two calls balance and the control keeps one subscription.
			if (e.NewValue != null)
			{
				itemsControl.DropDownClosed += DropDownClosed;
			}

			if (e.OldValue != null)
			{
				itemsControl.DropDownClosed -= DropDownClosed;
			}
		}

		private static readonly EventHandler DropDownClosed = new EventHandler(OnDropDownClosed);

		/// <summary>
		/// The connector is read from the sender at each close, so the shared handler finds the
		/// current connector; nothing is called if the connector has been cleared.
		/// </summary>
		private static void OnDropDownClosed(object sender, EventArgs e)
		{
			ViewEventConnector connector = GetPopupClosedConnector((HeaderedPopupItemsControl)sender);
			connector?.ExecuteHandler();
		}

		#endregion
	}
}
