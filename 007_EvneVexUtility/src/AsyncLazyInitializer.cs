using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;

namespace EvneVex.Utility
{
    /// <summary>
    /// A simpler version of AsyncLazy that does not need a return value.
    /// </summary>
    public class AsyncLazyInitializer
    {
        /// <summary>
        /// AsyncLazy needs a result type, and EmptyStruct carries no data. The action therefore
        /// runs at most once, and only its completion or failure is kept.
        /// </summary>
        private readonly AsyncLazy<EmptyStruct> _lazy;

        /// <summary>
        /// joinableTaskFactory may be null. Initialize then blocks with a plain awaiter instead of
        /// JoinableTaskFactory.Run.
        /// </summary>
        public AsyncLazyInitializer(Func<Task> action, JoinableTaskFactory joinableTaskFactory = null)
        {
            Microsoft.Requires.NotNull(action, nameof(action));

            JoinableTaskFactory = joinableTaskFactory;
            _lazy = new AsyncLazy<EmptyStruct>(
               async () =>
               {
                   // Running the continuation inline keeps it on the thread that finished the
                   // action, avoiding an extra scheduling hop.
                   await action().ConfigureAwaitRunInline();

                   return EmptyStruct.Instance;
               },
               joinableTaskFactory);
        }

        private JoinableTaskFactory JoinableTaskFactory { get; }

        /// <summary>
        /// Performs a non-blocking check to see if initialization is completed.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the action was completed, <c>false</c> if not
        /// </returns>
        public bool IsCompleted => _lazy.IsValueFactoryCompleted;

        /// <summary>
        /// Performs a non-blocking check to see if initialization is completed successfully.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the action completed successfully, <c>false</c> if not or if not completed
        /// </returns>
        public bool IsCompletedSuccessfully => IsCompleted && _lazy.GetValueAsync().Status == TaskStatus.RanToCompletion;

        /// <summary>
        /// Initializes the lazy, blocking until it is completed.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        public void Initialize(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The token cancels only this caller's wait, not the shared action. AsyncLazy caches
            // the outcome, so an action that faulted rethrows the same failure on every later
            // call.
            if (JoinableTaskFactory == null)
            {
                // No jtf provided, just use bare-bones awaiter
                _lazy.GetValueAsync(cancellationToken).GetAwaiter().GetResult();
            }
            else
            {
                // Let the jtf execute in the correct context if it has to/can
                JoinableTaskFactory.Run(() => _lazy.GetValueAsync(cancellationToken));
            }
        }

        /// <summary>
        /// Initializes the lazy action, returning immediately. InitializeAsync may be called concurrently,
        /// but the initialization action will only ever be executed once. Other invocations of InitializeAsync
        /// will wait for that single execution to complete. Once completed subsequent calls to InitializeAsync
        /// will return immediately given the initialization has already occurred.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A task that completes once initialization has completed</returns>
        public Task InitializeAsync(CancellationToken cancellationToken = default(CancellationToken)) => _lazy.GetValueAsync(cancellationToken);

        /// <summary>
        /// The only value ever produced is default(EmptyStruct).
        /// </summary>
        private struct EmptyStruct
        {
            internal static EmptyStruct Instance => default(EmptyStruct);
        }
    }
}
