/*
 * Runs a subclass's work on a Task and relays its outcome and progress to callbacks. A subclass
 * calls Start with its delegate, which builds the task on the shared CancellationTokenSource and
 * starts it, and the work calls ReportProgress and CancelIfPending. StatusAction runs after the
 * task ends and ProgressReportAction on each report, both on the scheduler captured at
 * construction. The status properties, Exception and Wait read CurrentTask, so they need Start
 * first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VelroLor.Framework.Tasks
{
    public abstract class AsyncTask
    {
        private Task _task;

        internal virtual Task CurrentTask
        {
            get { return _task; }
        }

        protected void Start(Action action)
        {
            // The task is built only once; a second Start reuses it, and Task.Start then throws
            // InvalidOperationException because a task cannot be started twice.
            _task = _task ?? new Task(action, CancellationTokenSource.Token);
            Start();
        }

        internal readonly CancellationTokenSource CancellationTokenSource;
        internal readonly TaskScheduler TaskScheduler;
        internal readonly Action StatusAction;
        internal readonly Action ProgressReportAction;

        public bool IsCompleted
        {
            get { return CurrentTask.Status == TaskStatus.RanToCompletion; }
        }

        public bool IsCancelled
        {
            get { return CurrentTask.Status == TaskStatus.Canceled; }
        }

        public bool IsFailed
        {
            get { return CurrentTask.Status == TaskStatus.Faulted; }
        }

        public bool IsRunning
        {
            get { return CurrentTask.Status == TaskStatus.Running; }
        }

        public AggregateException Exception
        {
            get { return CurrentTask.Exception; }
        }

        public ProgressInfo ProgressInfo { get; private set; }

        protected AsyncTask(Action statusAction, Action progressReportAction)
        {
            StatusAction = statusAction;
            ProgressReportAction = progressReportAction;
            
            ProgressInfo = new ProgressInfo();
            CancellationTokenSource = new CancellationTokenSource();
            TaskScheduler = TaskScheduler.Current;
        }

        internal void Start()
        {
            CurrentTask.Start();
            if (StatusAction != null)
            {
                // With TaskContinuationOptions.None and no token, StatusAction runs whether the
                // task completed, failed or was cancelled.
                CurrentTask.ContinueWith(delegate { StatusAction(); }, CancellationToken.None,
                    TaskContinuationOptions.None, TaskScheduler);
            }
        }
        protected void CancelIfPending()
        {
            if (CancellationTokenSource.Token.IsCancellationRequested)
            {
                // Throwing on the task's own token makes the task end as Canceled rather than
                // Faulted, which IsCancelled then reports.
                CancellationTokenSource.Token.ThrowIfCancellationRequested();
            }
        }

        public void Cancel()
        {
            CancellationTokenSource.Cancel();
        }

        public void Wait()
        {
            CurrentTask.Wait();
        }

        protected void ReportProgress(int current, string text = null)
        {
            // Passing no text sets Text to null, clearing any earlier message.
            ProgressInfo.Current = current;
            ProgressInfo.Text = text;
            ReportProgress();
        }

        protected void ReportProgress()
        {
            if (ProgressReportAction != null)
            {
                // Blocks the worker until the callback has run on the captured scheduler, so it
                // reads ProgressInfo before the next report changes it.
                Task.Factory.StartNew(ProgressReportAction, CancellationToken.None,
                    TaskCreationOptions.None, TaskScheduler).Wait();
            }
        }
    }
}
