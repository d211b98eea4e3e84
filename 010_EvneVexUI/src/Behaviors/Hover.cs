/*
 * Raises BeginHover and EndHover routed events and sets IsHoveredOver on any UIElement once
 * EnableHover has registered class handlers for mouse enter and leave. Entering an element records
 * it as the current element and starts a timer with that element's Interval. If the timer ticks
 * before a leave, the element is marked hovered and BeginHover is raised. A leave, or entering
 * another element, ends the hover on the current element and stops the timer; the current element
 * is kept in one static property shared by all handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Provides a set of attached properties to provide hover events for objects or elements.
	/// </summary>
	public static class Hover
	{
		/// <summary>
		/// Each thread gets its own DispatcherTimer, created on first use, because a
		/// DispatcherTimer ticks on the dispatcher of the thread that created it.
		/// </summary>
		private static ThreadLocal<DispatcherTimer> Timer { get; } = new ThreadLocal<DispatcherTimer>(() =>
		{
			var timer = new DispatcherTimer();
			timer.Tick += OnTimerTick;
			return timer;
		});

		private static void OnTimerTick(object sender, EventArgs e)
		{
			// Stopping first makes the timer fire once per entry; SetCurrentValue sets
			// IsHoveredOver without replacing a binding or local value on it.
			Timer.Value.Stop();
			if (CurrentElementUnderMouse != null)
			{
				CurrentElementUnderMouse.SetCurrentValue(IsHoveredOverProperty, true);
				CurrentElementUnderMouse.RaiseEvent(new HoverEventArgs(BeginHoverEvent, CurrentElementUnderMouse));
			}
		}

		private static UIElement CurrentElementUnderMouse { get; set; }

		public static void EnableHover()
		{
			EventManager.RegisterClassHandler(typeof(UIElement), UIElement.MouseEnterEvent, new MouseEventHandler(OnMouseEnter));
			EventManager.RegisterClassHandler(typeof(UIElement), UIElement.MouseLeaveEvent, new MouseEventHandler(OnMouseLeave));
		}

		private static void OnMouseEnter(object sender, MouseEventArgs e)
		{
			// Ending any hover on the previous element first means that entering a child ends the
			// parent's hover, so this code leaves at most one element marked hovered, and the
			// timer restarts for the new element.
			OnMouseLeave(sender, e);
			CurrentElementUnderMouse = (UIElement)sender;
			Timer.Value.Interval = GetInterval(CurrentElementUnderMouse);
			Timer.Value.Start();
		}

		private static void OnMouseLeave(object sender, MouseEventArgs e)
		{
			// The sender is ignored: the leave always applies to the current element, and EndHover
			// is raised only if the timer had marked it hovered, before the flag is cleared so
			// handlers still see it set. The timer is stopped in every case, so a pending hover
			// never fires.
			if (CurrentElementUnderMouse != null && GetIsHoveredOver(CurrentElementUnderMouse))
			{
				CurrentElementUnderMouse.RaiseEvent(new HoverEventArgs(EndHoverEvent, CurrentElementUnderMouse));
				CurrentElementUnderMouse.SetCurrentValue(IsHoveredOverProperty, false);
				CurrentElementUnderMouse = null;
			}
			Timer.Value.Stop();
		}

		#region Interval

		/// <summary>
		/// Interval defaults to the system mouse hover time and is read when the mouse enters, so a
		/// change takes effect on the next entry.
		/// </summary>
		public static readonly DependencyProperty IntervalProperty =
			DependencyProperty.RegisterAttached("Interval", typeof(TimeSpan), typeof(Hover),
			new FrameworkPropertyMetadata(SystemParameters.MouseHoverTime));

		public static TimeSpan GetInterval(UIElement element)
		{
			return (TimeSpan)element.GetValue(IntervalProperty);
		}

		public static void SetInterval(UIElement element, TimeSpan value)
		{
			element.SetValue(IntervalProperty, value);
		}

		#endregion

		#region BeginHover and EndHover

		/// <summary>
		/// Both events bubble, so a container can handle the hover of any element beneath it.
		/// </summary>
		public static readonly RoutedEvent BeginHoverEvent = EventManager.RegisterRoutedEvent("BeginHover",
			RoutingStrategy.Bubble, typeof(EventHandler<HoverEventArgs>), typeof(Hover));

		public static readonly RoutedEvent EndHoverEvent = EventManager.RegisterRoutedEvent("EndHover",
			RoutingStrategy.Bubble, typeof(EventHandler<HoverEventArgs>), typeof(Hover));

		public static void AddBeginHoverHandler(UIElement element, EventHandler<HoverEventArgs> handler)
		{
			element.AddHandler(BeginHoverEvent, handler);
		}

		public static void RemoveBeginHoverHandler(UIElement element, EventHandler<HoverEventArgs> handler)
		{
			element.RemoveHandler(BeginHoverEvent, handler);
		}

		public static void AddEndHoverHandler(UIElement element, EventHandler<HoverEventArgs> handler)
		{
			element.AddHandler(EndHoverEvent, handler);
		}

		public static void RemoveEndHoverHandler(UIElement element, EventHandler<HoverEventArgs> handler)
		{
			element.RemoveHandler(EndHoverEvent, handler);
		}

		#endregion

		#region IsHoveredOver

		/// <summary>
		/// IsHoveredOver has no metadata and so defaults to false; the timer tick and the leave
		/// handler set it.
		/// </summary>
		public static readonly DependencyProperty IsHoveredOverProperty =
			DependencyProperty.RegisterAttached("IsHoveredOver", typeof(bool), typeof(Hover));

		public static bool GetIsHoveredOver(UIElement element)
		{
			return (bool)element.GetValue(IsHoveredOverProperty);
		}

		public static void SetIsHoveredOver(UIElement element, bool value)
		{
			element.SetValue(IsHoveredOverProperty, value);
		}

		#endregion
	}

	public class HoverEventArgs : RoutedEventArgs
	{
		public HoverEventArgs(RoutedEvent evt, object source) :
			base(evt, source)
		{
		}
	}
}
