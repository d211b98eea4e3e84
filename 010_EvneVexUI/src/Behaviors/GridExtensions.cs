using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.Contracts;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Represents a connector for managing the row heights and column widths of a grid.
	/// </summary>
	public class GridStateConnector
	{
		/// <summary>
		/// The pending state to be set by <see cref="ApplyPendingState"/>.
		/// </summary>
		private GridState PendingState { get; set; }

		/// <summary>
		/// The getter method to retrieve the grid state for the view to persist.
		/// </summary>
		public Func<GridState> Getter { get; set; }

		/// <summary>
		/// The method for restoring the state of a grid's row heights and column widths.
		/// </summary>
		public Action<GridState> Setter { get; set; }

		/// <summary>
		/// Gets the state to persist.
		/// </summary>
		public GridState GetState()
		{
			// Returns null while no grid is attached and after the grid has unloaded.
			return Getter?.Invoke();
		}

		/// <summary>
		/// With no Setter, the state is kept as pending and applied later. A second call before
		/// then replaces the first pending state.
		/// </summary>
		public void SetState(GridState state)
		{
			if (Setter == null)
			{
				PendingState = state;
			}
			else
			{
				Setter.Invoke(state);
			}
		}

		/// <summary>
		/// Gets a value indicating whether there is a pending state or not.
		/// </summary>
		/// <value>
		/// <c>true</c> if [pending state]; otherwise, <c>false</c>.
		/// </value>
		public bool HasPendingState
		{
			get
			{
				return PendingState != null;
			}
		}

		/// <summary>
		/// Applies the pending state to the grid and clears the pending state.
		/// </summary>
		public void ApplyPendingState()
		{
			var pendingState = PendingState;
			if (pendingState != null)
			{
				SetState(pendingState);
			}
			PendingState = null;
		}
	}

	/// <summary>
	/// Represents the state associated with a grid.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("RowHeights = {" + nameof(RowHeights) + ".Length}, ColumnWidths = {" + nameof(ColumnWidths) + ".Length}")]
	public class GridState
	{
		/// <summary>
		/// Gets or sets the row heights.
		/// </summary>
		/// <value>
		/// The row heights.
		/// </value>
		public string[] RowHeights { get; set; }

		/// <summary>
		/// Gets or sets the column widths.
		/// </summary>
		/// <value>
		/// The column widths.
		/// </value>
		public string[] ColumnWidths { get; set; }
	}

	/// <summary>
	/// Wires a GridStateConnector's Getter and Setter to a Grid's row and column definitions.
	/// </summary>
	public static class GridExtensions
	{
		#region GridStateConnector Property

		/// <summary>
		/// Identifies the <see cref="GridStateConnectorProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty GridStateConnectorProperty =
			DependencyProperty.RegisterAttached("GridStateConnector", typeof(GridStateConnector), typeof(GridExtensions),
			new FrameworkPropertyMetadata(OnGridStateConnectorChanged));

		/// <summary>
		/// Gets the grid state connector associated with a grid.
		/// </summary>
		/// <param name="grid">The grid.</param>
		/// <returns>The grid state connector.</returns>
		public static GridStateConnector GetGridStateConnector(Grid grid)
		{
			return (GridStateConnector)grid.GetValue(GridStateConnectorProperty);
		}

		/// <summary>
		/// Retrieves the row heights and column widths for a grid and associates it with the specified state connector.
		/// </summary>
		/// <param name="grid">The grid from which to retrieve row heights and column widths.</param>
		/// <param name="value">The grid state connector that will serve as the target of the retrieved data.</param>
		public static void SetGridStateConnector(Grid grid, GridStateConnector value)
		{
			grid.SetValue(GridStateConnectorProperty, value);
		}

		private static readonly RoutedEventHandler LoadedHandler = new RoutedEventHandler(OnLoaded);
		/// <summary>
		/// Marks that LoadedHandler is attached, so it is not added twice if the connector is set
		/// again before the grid loads.
		/// </summary>
		private static readonly DependencyProperty LoadedEventHandlerProperty =
			DependencyProperty.RegisterAttached("LoadedEventHandler", typeof(RoutedEventHandler), typeof(GridExtensions));

		private static readonly RoutedEventHandler UnloadedHandler = new RoutedEventHandler(OnUnloaded);

		/// <summary>
		/// Called when [grid state connector changed].
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		public static void OnGridStateConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			Grid grid = (Grid)target;
			GridStateConnector oldConnector = e.OldValue as GridStateConnector;
			if (oldConnector != null)
			{
				grid.RemoveHandler(FrameworkElement.LoadedEvent, LoadedHandler);
				SetLoadedEventHandler(grid, null);
				grid.RemoveHandler(FrameworkElement.UnloadedEvent, UnloadedHandler);
				oldConnector.Getter = null;
				oldConnector.Setter = null;
			}

			GridStateConnector newConnector = e.NewValue as GridStateConnector;
			if (newConnector != null)
			{
				// Held weakly so the connector's delegates do not keep the grid alive. Using them
				// after the grid is collected throws InvalidOperationException.
				WeakReference<Grid> gridReference = new WeakReference<Grid>(grid);
				newConnector.Getter = () =>
				{
					GridLengthConverter converter = new GridLengthConverter();
					if (!gridReference.TryGetTarget(out Grid g))
					{
						throw new InvalidOperationException("Cannot retrieve grid state from garbage-collected grid.");
					}
					// Lengths are stored as GridLengthConverter strings. For example, rows of 2*,
					// Auto and 150 pixels give "2*", "Auto" and "150".
					return new GridState()
					{
						RowHeights = g.RowDefinitions.Select(r => converter.ConvertToString(r.Height)).ToArray(),
						ColumnWidths = g.ColumnDefinitions.Select(c => converter.ConvertToString(c.Width)).ToArray()
					};
				};
				newConnector.Setter = delegate(GridState state)
				{
					// A null state leaves the grid unchanged.
					if (state != null)
					{
						// A NotSupportedException from conversion stops the loops, and entries
						// already applied stay applied.
						try
						{
							GridLengthConverter converter = new GridLengthConverter();
							if (!gridReference.TryGetTarget(out Grid g))
							{
								throw new InvalidOperationException("Cannot set grid state on garbage-collected grid.");
							}
							// Only the overlapping count is applied. Three rows with two saved
							// heights set rows 0 and 1 and leave row 2 as it was; extra saved
							// entries are ignored.
							for (int i = 0; i < g.RowDefinitions.Count && i < state.RowHeights.Length; i++)
							{
								g.RowDefinitions[i].Height = (GridLength)converter.ConvertFromString(state.RowHeights[i]);
							}
							for (int i = 0; i < g.ColumnDefinitions.Count && i < state.ColumnWidths.Length; i++)
							{
								g.ColumnDefinitions[i].Width = (GridLength)converter.ConvertFromString(state.ColumnWidths[i]);
							}
						}
						catch (NotSupportedException)
						{
							// Ignore these errors...
						}
					}
				};

				// Unloaded clears Getter and Setter. After that, GetState returns null and
				// SetState only stores a pending state.
				grid.AddHandler(FrameworkElement.UnloadedEvent, UnloadedHandler, true);
				// A state set before the connector was attached is applied now if the grid is
				// loaded, otherwise on its next Loaded.
				if (newConnector.HasPendingState)
				{
					if (grid.IsLoaded)
					{
						newConnector.ApplyPendingState();
					}
					else
					{
						// If we already attached to LoadedEvent, don't do it again!
						if (GetLoadedEventHandler(grid) == null)
						{
							grid.AddHandler(FrameworkElement.LoadedEvent, LoadedHandler, true);
							SetLoadedEventHandler(grid, LoadedHandler);
						}
					}
				}
			}
		}

		private static RoutedEventHandler GetLoadedEventHandler(Grid grid)
		{
			return (RoutedEventHandler)grid.GetValue(LoadedEventHandlerProperty);
		}

		private static void SetLoadedEventHandler(Grid grid, RoutedEventHandler value)
		{
			grid.SetValue(LoadedEventHandlerProperty, value);
		}

		private static void OnLoaded(object sender, RoutedEventArgs e)
		{
			Grid grid = (Grid)sender;
			GridStateConnector connector = GetGridStateConnector(grid);
			if (connector?.HasPendingState == true)
			{
				connector.ApplyPendingState();
			}
			// The Loaded handler removes itself and clears the marker, so it runs once.
			grid.RemoveHandler(FrameworkElement.LoadedEvent, LoadedHandler);
			SetLoadedEventHandler(grid, null);
		}

		private static void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Grid grid = (Grid)sender;
			GridStateConnector connector = GetGridStateConnector(grid);
			if (connector != null)
			{
				connector.Getter = null;
				connector.Setter = null;
			}
			grid.RemoveHandler(FrameworkElement.UnloadedEvent, UnloadedHandler);
		}

		#endregion
	}
}
