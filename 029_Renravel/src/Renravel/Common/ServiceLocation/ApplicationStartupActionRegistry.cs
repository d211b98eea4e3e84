/*
 * Collects actions per initialization point and runs them when that point is reached. Registration
 * appends to a list made on first use for that point, and Initialize runs the list in registration
 * order. Caller entries run inline; background entries each get their own new thread. Entries are
 * never removed, so calling Initialize twice for one point runs its actions twice.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Renravel.Common.ServiceLocation
{
	public static class ApplicationStartupActionRegistry
	{
		private static readonly Dictionary<InitializationPoint, List<Tuple<Action, ExecutionThread>>> initializationActions;

		static ApplicationStartupActionRegistry()
		{
			initializationActions = new Dictionary<InitializationPoint, List<Tuple<Action, ExecutionThread>>>();
		}

		public static void RegisterInitAction(InitializationPoint initializationPoint, Action action)
		{
			// Without a thread choice, the action runs on the thread that calls Initialize.
			RegisterInitAction(initializationPoint, action, ExecutionThread.Caller);
		}

		public static void RegisterInitAction(InitializationPoint initializationPoint, Action action, ExecutionThread executionThread)
		{
			if (!initializationActions.TryGetValue(initializationPoint, out List<Tuple<Action, ExecutionThread>> actions))
			{
				actions = new List<Tuple<Action, ExecutionThread>>();
				initializationActions.Add(initializationPoint, actions);
			}

			actions.Add(new Tuple<Action, ExecutionThread>(action, executionThread));
		}

		public static void Initialize(InitializationPoint initializationPoint)
		{
			// A point with nothing registered does nothing.
			if (initializationActions.TryGetValue(initializationPoint, out var actions))
			{
				foreach (var action in actions)
				{
					if (action.Item2 == ExecutionThread.Background)
					{
						var act = action.Item1;
						// The thread is started and not joined, so Initialize returns without
						// waiting for it.
						new Thread(context => { act(); }).Start();
					}
					else
					{
						action.Item1();
					}
				}
			}
		}
	}
}
