/*
 * Attached properties here let code outside the view reach keyboard focus through connector
 * objects, and let markup opt elements into focus behaviors. For each connector property, the
 * change callback gives the old connector a null handler and gives the new one a closure over the
 * element, so a later call on the connector acts on, or reads from, that element.
 * FocusFirstInTabOrder moves focus once, either at once or on the first Loaded event.
 * TrapFocusOnValidationFailure pulls focus back to an element whose validation has an error. The
 * static handler delegates are shared by every element, so each handler works out its element from
 * the sender.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvneVex.Utility;
using EvneVex.UI.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Exposes properties related to keyboard focus and usability scenarios.
	/// </summary>
	public static class FocusUtilities
	{
		#region FocusConnector

		public static readonly DependencyProperty FocusConnectorProperty =
			DependencyProperty.RegisterAttached("FocusConnector", typeof(FocusActionConnector), typeof(FocusUtilities),
			new FrameworkPropertyMetadata(OnFocusConnectorChanged));

		public static FocusActionConnector GetFocusConnector(FrameworkElement element)
		{
			return (FocusActionConnector)element.GetValue(FocusConnectorProperty);
		}

		public static void SetFocusConnector(FrameworkElement element, FocusActionConnector value)
		{
			element.SetValue(FocusConnectorProperty, value);
		}

		/// <summary>
		/// The old connector is given a null handler first, so it no longer holds a handler bound
		/// to this element. The new connector's handler closes over the element, so the connector
		/// keeps the element reachable until it is detached.
		/// </summary>
		public static void OnFocusConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement element = (FrameworkElement)target;
			FocusActionConnector oldConnector = e.OldValue as FocusActionConnector;
			if (oldConnector != null)
			{
				oldConnector.SetExecuteHandler(null);
			}

			FocusActionConnector newConnector = e.NewValue as FocusActionConnector;
			if (newConnector != null)
			{
				// A EvneVexTreeView is rejected when the connector is attached, not later when
				// focus is requested.
				if (target is EvneVexTreeView)
				{
					throw new NotSupportedException("The FocusUtilities.FocusConnectorProperty attached property is not supported for the EvneVexTreeView.  Use the BringIntoViewConnector property on the EvneVexTreeView control directly.");
				}
				else
				{
					// Configure the connector to provide Focus support for this element
					newConnector.SetExecuteHandler(
						(args) =>
							{
								// TreeView is tested before the general ItemsControl case because
								// a TreeView is itself an ItemsControl and needs the
								// level-by-level walk below.
								TreeView treeView = element as TreeView;
								if (treeView != null)
								{
									// Tree view handler...
									ILegacyTreeViewViewModel viewModel = treeView.GetDataContextOfInterfaceType<ILegacyTreeViewViewModel>();
									// lastItemsControl starts at the tree and moves down one
									// container per path node; for a path of three nodes it
									// becomes the top-level item's container, then the child's,
									// then the grandchild's, which is the one focused.
									ItemsControl lastItemsControl = treeView;
									viewModel.VisitNodesAlongPath(args.ItemPath,
										autoLoadChildren: true,
										func: (node, pathIndex) =>
											{
												// Each node's BringIntoView runs before its
												// container is looked up. ContainerFromIndex gives
												// null when the item has no generated container, and
												// the callback then returns false to
												// VisitNodesAlongPath.
												node.BringIntoView();
												int itemIndex = lastItemsControl.Items.IndexOf(node);
												lastItemsControl = lastItemsControl.ItemContainerGenerator.ContainerFromIndex(itemIndex) as ItemsControl;
												return lastItemsControl != null;
											}
										);
								// If any level had no container, lastItemsControl is null here and
								// nothing is focused.
								lastItemsControl?.Focus();
								}
								else
								{
									ItemsControl itemsControl = element as ItemsControl;
									if (itemsControl != null)
									{
										// Let's assume it's an ItemsControl.
										var viewModel = element.GetDataContextOfInterfaceType<IItemsControlViewModel>();

										// The item is matched by comparing each view-model item's
										// ItemId with ItemPath; a result below zero means no
										// match, and nothing happens.
										int itemIndex = viewModel.Items.Cast<IItemViewModel>().IndexOf(item => item.ItemId == args.ItemPath);
										if (itemIndex >= 0)
										{
											IItemViewModel child = viewModel.Items[itemIndex];
											child.BringIntoView();
											// The index is looked up again in the control's own
											// Items, whose order can differ from the view model's
											// list, before the container is fetched; a missing
											// container makes the Focus call do nothing.
											itemIndex = itemsControl.Items.IndexOf(child);
											(itemsControl.ItemContainerGenerator.ContainerFromIndex(itemIndex) as UIElement)?.Focus();
										}
									}
									else
									{
										// Let's assume it's a framework element...
										element.BringIntoView();
										element.Focus();
									}
								}
							});
				}
			}
		}

		#endregion

		#region FocusFirstInTabOrder

		public static readonly DependencyProperty FocusFirstInTabOrderProperty =
			DependencyProperty.RegisterAttached("FocusFirstInTabOrder", typeof(bool), typeof(FocusUtilities),
			new FrameworkPropertyMetadata(OnFocusFirstInTabOrderChanged));

		public static bool GetFocusFirstInTabOrder(FrameworkElement element)
		{
			return (bool)element.GetValue(FocusFirstInTabOrderProperty);
		}

		public static void SetFocusFirstInTabOrder(FrameworkElement element, bool value)
		{
			element.SetValue(FocusFirstInTabOrderProperty, value);
		}

		public static void OnFocusFirstInTabOrderChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement element = (FrameworkElement)target;
			// A true old value may have left a Loaded handler waiting, so it is removed before the
			// new value is acted on; turning the property off does not take back focus that has
			// already moved.
			if ((bool)e.OldValue)
			{
				element.RemoveHandler(FrameworkElement.LoadedEvent, LoadedHandler);
			}

			if ((bool)e.NewValue)
			{
				// An element that is already loaded gets focus moved right away. Otherwise the
				// move waits for Loaded, subscribed with handledEventsToo so that a handler
				// marking Loaded as handled does not block it.
				if (element.IsLoaded)
				{
					SetFocusOnFirstElementInTabOrder(element);
				}
				else
				{
					element.AddHandler(FrameworkElement.LoadedEvent, LoadedHandler, true);
				}
			}
		}

		private static void SetFocusOnFirstElementInTabOrder(FrameworkElement element)
		{
			// MoveFocus with Next asks WPF to move keyboard focus to the next element in tab
			// order, starting from this element.
			element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		private static readonly RoutedEventHandler LoadedHandler = new RoutedEventHandler(OnLoaded);

		private static void OnLoaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement element = (FrameworkElement)sender;
			// The handler removes itself before moving focus, so focus moves only on the first
			// Loaded event, not on each reload.
			element.RemoveHandler(FrameworkElement.LoadedEvent, LoadedHandler);
			SetFocusOnFirstElementInTabOrder(element);
		}

		#endregion

		#region IsKeyboardFocusedConnector

		public static readonly DependencyProperty IsKeyboardFocusedConnectorProperty =
			DependencyProperty.RegisterAttached("IsKeyboardFocusedConnector", typeof(ViewFuncConnector<bool>), typeof(FocusUtilities),
			new FrameworkPropertyMetadata(OnIsKeyboardFocusedConnectorChanged));

		public static ViewFuncConnector<bool> GetIsKeyboardFocusedConnector(UIElement target)
		{
			return (ViewFuncConnector<bool>)target.GetValue(IsKeyboardFocusedConnectorProperty);
		}

		public static void SetIsKeyboardFocusedConnector(UIElement target, ViewFuncConnector<bool> value)
		{
			target.SetValue(IsKeyboardFocusedConnectorProperty, value);
		}

		private static void OnIsKeyboardFocusedConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			UIElement element = (UIElement)target;
			ViewFuncConnector<bool> oldConnector = e.OldValue as ViewFuncConnector<bool>;
			if (oldConnector != null)
			{
				oldConnector.ExecuteHandler = null;
			}

			ViewFuncConnector<bool> newConnector = e.NewValue as ViewFuncConnector<bool>;
			if (newConnector != null)
			{
				// The function reads IsKeyboardFocused each time it is invoked, so the connector
				// reports the element's state at call time rather than a captured value.
				newConnector.ExecuteHandler = () => element.IsKeyboardFocused;
			}
		}

		#endregion

		#region IsKeyboardFocusWithinConnector

		public static readonly DependencyProperty IsKeyboardFocusWithinConnectorProperty =
			DependencyProperty.RegisterAttached("IsKeyboardFocusWithinConnector", typeof(ViewFuncConnector<bool>), typeof(FocusUtilities),
			new FrameworkPropertyMetadata(OnIsKeyboardFocusWithinConnectorChanged));

		public static ViewFuncConnector<bool> GetIsKeyboardFocusWithinConnector(UIElement target)
		{
			return (ViewFuncConnector<bool>)target.GetValue(IsKeyboardFocusWithinConnectorProperty);
		}

		public static void SetIsKeyboardFocusWithinConnector(UIElement target, ViewFuncConnector<bool> value)
		{
			target.SetValue(IsKeyboardFocusWithinConnectorProperty, value);
		}

		private static void OnIsKeyboardFocusWithinConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			UIElement element = (UIElement)target;
			ViewFuncConnector<bool> oldConnector = e.OldValue as ViewFuncConnector<bool>;
			if (oldConnector != null)
			{
				oldConnector.ExecuteHandler = null;
			}

			ViewFuncConnector<bool> newConnector = e.NewValue as ViewFuncConnector<bool>;
			if (newConnector != null)
			{
				// Unlike IsKeyboardFocused, IsKeyboardFocusWithin is also true when focus is on a
				// descendant of the element.
				newConnector.ExecuteHandler = () => element.IsKeyboardFocusWithin;
			}
		}

		#endregion

		#region TrapFocusOnValidationFailure

		public static readonly DependencyProperty TrapFocusOnValidationFailureProperty =
			DependencyProperty.RegisterAttached("TrapFocusOnValidationFailure", typeof(bool), typeof(FocusUtilities),
			new FrameworkPropertyMetadata(OnTrapFocusOnValidationFailurePropertyChanged));

		public static bool GetTrapFocusOnValidationFailure(UIElement element)
		{
			return (bool)element.GetValue(TrapFocusOnValidationFailureProperty);
		}

		public static void SetTrapFocusOnValidationFailure(UIElement element, bool value)
		{
			element.SetValue(TrapFocusOnValidationFailureProperty, value);
		}

		private static void OnTrapFocusOnValidationFailurePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			UIElement element = (UIElement)target;
			// True adds the handler and false removes it; handledEventsToo is true so the check
			// runs even if another handler has handled the preview event.
			if ((bool)e.NewValue)
			{
				element.AddHandler(UIElement.PreviewLostKeyboardFocusEvent, PreviewLostKeyboardFocusHandler, true);
			}
			else
			{
				element.RemoveHandler(UIElement.PreviewLostKeyboardFocusEvent, PreviewLostKeyboardFocusHandler);
			}
		}

		private static readonly KeyboardFocusChangedEventHandler PreviewLostKeyboardFocusHandler = new KeyboardFocusChangedEventHandler(PreviewLostKeyboardFocus);

		private static void PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			UIElement element = (UIElement)sender;
			// The check is queued at DataBind priority rather than run inside the preview event,
			// which fires before focus actually leaves. By the time it runs, a binding updated on
			// focus loss has had its chance to set the error that GetHasError reads, and an
			// element with an error takes focus back.
			element.Dispatcher.BeginInvoke((Action)(() =>
			{
				if (Validation.GetHasError(element))
				{
					element.Focus();
				}
			}), System.Windows.Threading.DispatcherPriority.DataBind);
		}

		#endregion
	}
}
