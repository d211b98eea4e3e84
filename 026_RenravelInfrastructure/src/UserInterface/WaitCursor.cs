/*
 * Shows an application-wide wait cursor through Mouse.OverrideCursor and later restores the
 * earlier one. StartWait pushes the current override cursor onto a shared static stack and
 * installs the wait cursor. Dispose or EndWait schedules a background-priority tick that pops and
 * restores it, so nested waits unwind in reverse order. Reset empties the stack and clears the
 * override. Cursor reads and writes from other threads are marshalled onto the application
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Renravel.Common;

namespace Renravel.Infrastructure.UserInterface
{
	public class WaitCursor : IDisposable
	{
		#region Construction

		private WaitCursor()
		{
			WaitCursorStack.Push(Cursor);
			Cursor = WaitCursorProvider;
		}

		/// <summary>Resets the wait cursor to the default state.</summary>
		public static void Reset()
		{
			try
			{
				waitCursorStack = null;
				Cursor = null;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "resetting wait cursor");
				throw;
			}
		}

		public static void EndWait()
		{
			try
			{
				// This constructor overload starts the timer at once. With a zero interval and
				// Background priority, the tick runs only after pending higher-priority dispatcher
				// work, so the previous cursor returns after the UI has caught up rather than
				// immediately.
				DispatcherTimer dispatcherTimer = new(
					TimeSpan.FromSeconds(0d),
					DispatcherPriority.Background,
					dispatcherTimer_TickEventHandler,
					Application.Current.Dispatcher);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "ending wait for cursor");
				throw;
			}
		}

		public static WaitCursor StartWait()
		{
			try
			{
				return new WaitCursor();
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "starting wait for cursor");
				throw;
			}
		}

		public void Dispose()
		{
			try
			{
				EndWait();
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "disposing of wait cursor");
				throw;
			}
		}

		#endregion

		// ReSharper disable InconsistentNaming
		#region Class methods and properties

		private static void dispatcherTimer_TickEventHandler(object sender, EventArgs e)
		{
			if (sender is DispatcherTimer dispatcherTimer)
			{
				dispatcherTimer.Stop();

				// An empty stack, for example after Reset or an extra EndWait, leaves the cursor
				// unchanged.
				if (WaitCursorStack.Count > 0)
				{
					Cursor = WaitCursorStack.Pop();
				}
			}
		}

		private static Cursor WaitCursorProvider
		{
			get
			{
				// The wait cursor is taken from the Cursor of a FrameworkElement resource and
				// cached. The resource has to resolve to a FrameworkElement for this to return a
				// cursor.
				waitCursorProvider ??= ((FrameworkElement)Application.Current.TryFindResource("RenravelWaitCursorProviderElement")).Cursor;

				return waitCursorProvider;
			}
		}

		private static Cursor Cursor
		{
			get
			{
				if (Application.Current != null && Application.Current.Dispatcher.Thread.ManagedThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
				{
					// When accessing the cursor on another thread...
					return (Cursor)Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<Cursor>(() => Mouse.OverrideCursor));
				}

				return Mouse.OverrideCursor;
			}

			set
			{
				if (Application.Current != null && Application.Current.Dispatcher.Thread.ManagedThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
				{
					// When changing the cursor on another thread...
					Application.Current.Dispatcher.Invoke(
						DispatcherPriority.Normal,
						new Action(() => Mouse.OverrideCursor = value));

					return;
				}

				Mouse.OverrideCursor = value;
			}
		}

		private static Stack<Cursor> WaitCursorStack
		{
			get
			{
				waitCursorStack ??= new();

				return waitCursorStack;
			}
		}

		#endregion

		private static Cursor waitCursorProvider;
		private static Stack<Cursor> waitCursorStack;

		// ReSharper restore InconsistentNaming
	}
}
