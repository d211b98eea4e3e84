/*
 * Lets a FrameworkElement share its layout state through a UIStateConnector, and lets its data
 * context follow its load status. Setting Connector points the connector's Getter and Setter at
 * delegates that capture or restore Grid row and column sizes, or the column widths of a ListView
 * whose View is a GridView, holding the element only through a weak reference. State handed to the
 * connector while no Setter was attached is applied at once if the element is loaded, or else on
 * its first Loaded event. Unloading detaches the delegates, so later SetState calls are cached as
 * pending. Setting Persists sets LoadUIStateEnabled on the element's IPersistUIState data context:
 * true when loaded, false when unloaded, and the current load status when the data context
 * changes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Controls;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Attaches to <see cref="FrameworkElement"/> instances and provides a <see cref="UIStateConnector"/> to communicate state.
	/// </summary>
	public static class UIState
	{
		/// <summary>
		/// Identifies the UIStateConnector attached property.
		/// </summary>
		public static readonly DependencyProperty ConnectorProperty =
			DependencyProperty.RegisterAttached("Connector", typeof(UIStateConnector),
				typeof(UIState), new FrameworkPropertyMetadata(OnConnectorChanged));

		/// <summary>
		/// Gets the <see cref="UIStateConnector"/> attached property.
		/// </summary>
		public static UIStateConnector GetConnector(FrameworkElement target)
		{
			return (UIStateConnector) target.GetValue(ConnectorProperty);
		}

		/// <summary>
		/// Sets the <see cref="UIStateConnector"/> attached property.
		/// </summary>
		public static void SetConnector(FrameworkElement target, UIStateConnector value)
		{
			target.SetValue(ConnectorProperty, value);
		}

		private static readonly RoutedEventHandler LoadedHandler = OnLoaded;
		/// <summary>
		/// Per-element flag that stops the one-shot Loaded handler from being added twice when
		/// Connector is set more than once before the element loads.
		/// </summary>
		private static readonly DependencyProperty IsWaitingForLoadProperty =
			DependencyProperty.RegisterAttached("IsWaitingForLoad", typeof(bool), typeof(UIState));

		private static readonly RoutedEventHandler UnloadedHandler = OnUnloaded;

		private static void OnConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			var element = (FrameworkElement) target;

			var oldConnector = e.OldValue as UIStateConnector;
			if (oldConnector != null)
			{
				element.RemoveHandler(Control.LoadedEvent, LoadedHandler);
				element.RemoveHandler(Control.UnloadedEvent, UnloadedHandler);

				// Cutting the old connector loose means its GetState returns null and its SetState
				// only caches state instead of touching this element.
				oldConnector.Getter = null;
				oldConnector.Setter = null;
			}

			var newConnector = e.NewValue as UIStateConnector;
			if (newConnector != null)
			{
				// The weak reference keeps the connector's delegates from holding the element
				// alive; once the element is collected, DereferenceElement throws instead of
				// returning null.
				var elementReference = new WeakReference<FrameworkElement>(element);

				newConnector.Getter = () => CaptureElementState(elementReference);
				newConnector.Setter = state => RestoreElementState(elementReference, state);

				// The true argument makes the handler run even when another handler has already
				// marked Unloaded as handled.
				element.AddHandler(Control.UnloadedEvent, UnloadedHandler, true);

				// Pending state was cached by SetState while Setter was null; it needs a loaded
				// element, so it is replayed now or deferred to Loaded.
				if (newConnector.HasPendingState)
				{
					if (element.IsLoaded)
					{
						newConnector.RestoreSavedState();
					}
					else if (!GetIsWaitingForLoad(element))
					{
						element.AddHandler(Control.LoadedEvent, LoadedHandler, true);
						SetIsWaitingForLoad(element, true);
					}
				}
			}
		}

		private static bool GetIsWaitingForLoad(FrameworkElement element)
		{
			return (bool) element.GetValue(IsWaitingForLoadProperty);
		}

		private static void SetIsWaitingForLoad(FrameworkElement element, bool value)
		{
			element.SetValue(IsWaitingForLoadProperty, value);
		}
		
		private static void OnLoaded(object sender, RoutedEventArgs e)
		{
			var element = (FrameworkElement) sender;

			var connector = GetConnector(element);
			if (connector != null && connector.HasPendingState)
			{
				connector.RestoreSavedState();
			}

			// The handler removes itself after the first load and clears the flag, so a later
			// Connector change can arm it again.
			element.RemoveHandler(Control.LoadedEvent, LoadedHandler);
			SetIsWaitingForLoad(element, false);
		}

		private static void OnUnloaded(object sender, RoutedEventArgs e)
		{
			var element = (FrameworkElement) sender;

			var connector = GetConnector(element);
			if (connector != null)
			{
				// Reloading the element does not reconnect these delegates; only setting Connector
				// again does.
				connector.Getter = null;
				connector.Setter = null;
			}

			element.RemoveHandler(Control.UnloadedEvent, UnloadedHandler);
		}

		/// <summary>
		/// Lengths are kept as GridLengthConverter strings, for example "Auto", "2*" or a pixel
		/// number, so star and auto sizing survive a round trip.
		/// </summary>
		[Serializable]
		[DebuggerDisplay("RowHeights = {RowHeights.Length}, ColumnWidths = {ColumnWidths.Length}")]
		private class GridState
		{
			internal string[] RowHeights { get; set; }

			internal string[] ColumnWidths { get; set; }
		}

		[Serializable]
		[DebuggerDisplay("ColumnWidths = {ColumnWidths.Length}")]
		private class ListViewState
		{
			internal double[] ColumnWidths { get; set; }
		}

		private static object CaptureElementState(WeakReference<FrameworkElement> elementReference)
		{
			var element = DereferenceElement(elementReference);

			if (element is Grid grid)
			{
				var measurementConverter = new GridLengthConverter();
				
				return new GridState
				{
					RowHeights = grid.RowDefinitions.Select(r => measurementConverter.ConvertToString(r.Height)).ToArray(),
					ColumnWidths = grid.ColumnDefinitions.Select(c => measurementConverter.ConvertToString(c.Width)).ToArray(),
				};
			}

			// GridViewColumn widths are copied as raw doubles, including NaN for auto-sized
			// columns.
			if (element is ListView list && list.View is GridView gridView)
			{
				return new ListViewState
				{
					ColumnWidths = gridView.Columns.Select(c => c.Width).ToArray(),
				};
			}

			// Because GetState invokes this through Getter, the exception reaches whoever calls
			// GetState on the connector.
			throw new NotSupportedException("Unsupported element type for UIStateConnector: " + element.GetType().Name);
		}
		
		private static void RestoreElementState(WeakReference<FrameworkElement> elementReference, object state)
		{
			// A null state is ignored, so restoring with nothing saved leaves the layout
			// unchanged.
			if (state == null)
				return;

			var element = DereferenceElement(elementReference);

			if (element is Grid grid)
			{
				try
				{
					var gridState = (GridState) state;
					var measurementConverter = new GridLengthConverter();

					// The loop is bounded by both counts: with 3 rows and 5 saved heights, only
					// the first 3 are applied; with 5 rows and 3 saved heights, rows 3 and 4 keep
					// their current height.
					for (var index = 0; index < grid.RowDefinitions.Count && index < gridState.RowHeights.Length; index++)
						grid.RowDefinitions[index].Height = (GridLength)measurementConverter.ConvertFromString(gridState.RowHeights[index]);

					for (var index = 0; index < grid.ColumnDefinitions.Count && index < gridState.ColumnWidths.Length; index++)
						grid.ColumnDefinitions[index].Width = (GridLength)measurementConverter.ConvertFromString(gridState.ColumnWidths[index]);
				}
				catch (NotSupportedException)
				{
					// even though the "state" is specifically "GridState", it could have been saved before the layout was finished.
				}
			}
			else if (element is ListView list && list.View is GridView gridView)
			{
				// The cast expects state produced by CaptureElementState for a ListView; widths
				// are matched by position, as for Grid rows.
				var listState = (ListViewState) state;

				for (var index = 0; index < gridView.Columns.Count && index < listState.ColumnWidths.Length; index++)
					gridView.Columns[index].Width = listState.ColumnWidths[index];
			}
			else
			{
				throw new NotSupportedException("Unsupported element type for UIStateConnector: " + element.GetType().Name);
			}
		}
		
		private static FrameworkElement DereferenceElement(WeakReference<FrameworkElement> elementReference)
		{
			if (!elementReference.TryGetTarget(out var target))
				throw new InvalidOperationException("Cannot retrieve " + nameof(FrameworkElement) + " state from garbage-collected " + nameof(FrameworkElement) + ".");
			return target;
		}

		/// <summary>
		/// Identifies the Persists attached property.
		/// </summary>
		public static readonly DependencyProperty PersistsProperty =
			DependencyProperty.RegisterAttached("Persists", typeof(bool), typeof(UIState),
				new FrameworkPropertyMetadata(OnPersistsChanged));

		/// <summary>
		/// Gets the Persists attached property.
		/// </summary>
		private static bool GetPersists(FrameworkElement element)
		{
			return (bool) element.GetValue(PersistsProperty);
		}

		/// <summary>
		/// Sets the Persists attached property.
		/// </summary>
		public static void SetPersists(FrameworkElement element, bool value)
		{
			element.SetValue(PersistsProperty, value);
		}

		private static readonly DependencyPropertyChangedEventHandler DataContextChangedHandler = OnDataContextChanged;
		private static readonly RoutedEventHandler Persists_LoadedHandler = Persists_OnLoaded;
		private static readonly RoutedEventHandler Persists_UnloadedHandler = Persists_OnUnloaded;

		private static void OnPersistsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			var element = (FrameworkElement) target;

			// Old handlers come off before new ones go on, so setting true twice in a row never
			// leaves duplicate subscriptions.
			if ((bool) e.OldValue)
			{
				element.DataContextChanged -= DataContextChangedHandler;
				element.RemoveHandler(Control.LoadedEvent, Persists_LoadedHandler);
				element.RemoveHandler(Control.UnloadedEvent, Persists_UnloadedHandler);
			}

			if ((bool) e.NewValue)
			{
				element.DataContextChanged += DataContextChangedHandler;
				element.AddHandler(Control.LoadedEvent, Persists_LoadedHandler, true);
				element.AddHandler(Control.UnloadedEvent, Persists_UnloadedHandler, true);
			}
		}

		private static void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var element = (FrameworkElement) sender;
			// A new data context receives the element's current load status right away, rather
			// than waiting for the next Loaded or Unloaded event.
			EnableOrDisableLoadUIState(sender, element.IsLoaded);
		}

		private static void Persists_OnLoaded(object sender, RoutedEventArgs e)
		{
			EnableOrDisableLoadUIState(sender, true);
		}

		private static void Persists_OnUnloaded(object sender, RoutedEventArgs e)
		{
			EnableOrDisableLoadUIState(sender, false);
		}

		private static void EnableOrDisableLoadUIState(object sender, bool enable)
		{
			var element = (FrameworkElement) sender;
			// A null DataContext is skipped silently, but a non-null one that does not implement
			// IPersistUIState throws.
			if (element.DataContext != null)
			{
				var persistable = element.DataContext as IPersistUIState;
				if (persistable == null)
				{
					throw new InvalidOperationException("Element " + element.GetType().Name + " must implement IPersistUIState if PersistsProperty is set to True.");
				}

				persistable.LoadUIStateEnabled = enable;
			}
		}
	}
}
