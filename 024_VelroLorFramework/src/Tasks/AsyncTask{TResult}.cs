/*
 * Adds a result to AsyncTask by holding a Task<TResult> and exposing it through the CurrentTask
 * override, so the base status properties and Start work on it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VelroLor.Framework.Tasks
{
    public abstract class AsyncTask<TResult> : AsyncTask
    {
        private Task<TResult> _task;

        internal override Task CurrentTask
        {
            get { return _task; }
        }

        public TResult Result
        {
            // Task.Result blocks until the task ends and throws AggregateException if it failed or
            // was cancelled.
            get { return _task.Result; }
        }

        protected AsyncTask(Action statusAction, Action progressReportAction)
            : base(statusAction, progressReportAction)
        { }

        protected void Start(Func<TResult> func)
        {
            _task = _task ?? new Task<TResult>(func, CancellationTokenSource.Token);
            Start();
        }
    }
}
