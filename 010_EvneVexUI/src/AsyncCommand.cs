using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace EvneVex.UI
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by invoking delegates.
    /// </summary>
    public sealed class AsyncCommand<TResult> : IAsyncCommand, ICommand, INotifyPropertyChanged
    {
        private readonly Func<object, CancellationToken, Task<TResult>> _executeAsync;

        // We use this to help determine if we should set the CancellationToken to Cancellation Requested
        // when a command is run.
        private CancelAsyncCommand CancelCommand { get; }

        public NotifyTask<TResult>? Execution { get; private set; }

        /// <summary>
        /// A null canExecute means the command is enabled whenever it is idle.
        /// </summary>
        public AsyncCommand(Func<object?, CancellationToken, Task<TResult>> executeAsync, Func<object?, bool>? canExecute)
        {
            _executeAsync = executeAsync;
            CanExecute = canExecute;
            CancelCommand = new CancelAsyncCommand();
        }

        public Func<object?, bool>? CanExecute { get; }

        public bool IsExecuting => Execution != null && Execution.IsNotCompleted;

        public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();

        public async Task ExecuteAsync(object? parameter)
        {
            // A token cancelled during an earlier run is replaced here, so a new run never starts
            // already cancelled.
            CancelCommand.NotifyCommandStarting();
            TaskCompletionSource<object?> tcs = new TaskCompletionSource<object?>();
            // The body is chained behind tcs.Task, so it cannot start before Execution is assigned
            // and its change notifications are raised; a body that finishes synchronously would
            // otherwise complete before Execution exists.
            Execution = NotifyTask.Create(DoExecuteAsync(tcs.Task, _executeAsync, parameter, CancelCommand.Token));
            RaiseCanExecuteChanged();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Execution)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExecuting)));
            // The command body starts running only from this point.
            tcs.SetResult(null);

            // Waits for completion first, so CanExecute and IsExecuting are refreshed before any
            // exception from the body is rethrown by the next await.
            await Execution.TaskCompleted;
            RaiseCanExecuteChanged();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExecuting)));

            //  propagate exceptions
            await Execution.Task;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        #region ICommand

        /// <summary>
        /// Routed through CommandManager, so RaiseCanExecuteChanged requeries every command, not
        /// only this one.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// Disabled while a run is in progress, so the ICommand path never overlaps runs; calling
        /// ExecuteAsync directly skips this check.
        /// </summary>
        bool ICommand.CanExecute(object? parameter) => !IsExecuting && (CanExecute == null || CanExecute(parameter));

        /// <summary>
        /// Being async void, exceptions from ExecuteAsync surface on the caller's synchronization
        /// context rather than in a returned task.
        /// </summary>
        async void ICommand.Execute(object? parameter) => await ExecuteAsync(parameter);

        #endregion

        private static async Task<TResult> DoExecuteAsync(Task precondition, Func<object?, CancellationToken, Task<TResult>> executeAsync, object? parameter, CancellationToken cancellationToken)
        {
            await precondition;
            return await executeAsync(parameter, cancellationToken);
        }

        /// This class implements the "Cancel" button that is shared between commands
        /// (as such, it's more of a view-specific type that is shoehorned into the VM).
        /// NOTE: since we're sharing the view for this "super command", we are assuming that only one command
        /// will be run at a time. Given the "async command" pattern of disabling the command until
        /// it completes, this works for our purposes.
        private sealed class CancelAsyncCommand : ICommand
        {
            private bool _commandExecuting;
            private CancellationTokenSource _cts = new CancellationTokenSource();

            public CancellationToken Token => _cts.Token;

            private static void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();

            public void NotifyCommandStarting()
            {
                _commandExecuting = true;
                if (_cts.IsCancellationRequested)
                {
                    _cts = new CancellationTokenSource();
                    RaiseCanExecuteChanged();
                }
            }

            public void NotifyCommandFinished()
            {
                _commandExecuting = false;
                RaiseCanExecuteChanged();
            }

            #region ICommand

            event EventHandler ICommand.CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            /// <summary>
            /// Enabled only while a command runs and the current token has not been cancelled yet.
            /// </summary>
            bool ICommand.CanExecute(object? parameter) => _commandExecuting && !_cts.IsCancellationRequested;

            void ICommand.Execute(object? parameter)
            {
                // Only signals the token; the running body must observe it to actually stop.
                _cts.Cancel();
                RaiseCanExecuteChanged();
            }

            #endregion
        }
    }
}
