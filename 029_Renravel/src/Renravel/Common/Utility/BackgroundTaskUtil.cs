using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Renravel.Common.Utility
{
	using Exception = System.Exception;

	public static class BackgroundTaskUtil
	{
		/// <summary>
		/// Runs the worker on a pool thread. onSuccess or onError then runs on the caller's
		/// synchronization context (the UI thread when called from it), or on the pool thread when
		/// there is none. A failure without onError is logged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Task ExecuteAsync(Action backgroundWorker, Action onSuccess = null, Action<Exception> onError = null)
		{
			var callerContext = SynchronizationContext.Current;
			var scheduler = callerContext != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;

			return Task.Run(backgroundWorker).ContinueWith(task =>
			{
				if (task.IsFaulted)
				{
					var exception = task.Exception.InnerExceptions.Count == 1 ? task.Exception.InnerException : task.Exception;
					if (onError != null)
					{
						onError(exception);
					}
					else
					{
						ExceptionLogger.LogException(exception, "executing background task");
					}
				}
				else
				{
					onSuccess?.Invoke();
				}
			}, CancellationToken.None, TaskContinuationOptions.None, scheduler);
		}
	}
}
