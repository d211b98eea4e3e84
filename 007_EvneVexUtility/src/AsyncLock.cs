/*
 * Provides a mutual-exclusion lock that works across await. LockAsync waits on a one-slot
 * semaphore and hands back a single shared releaser, whose Dispose frees the slot for the next
 * waiter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvneVex.Utility
{
    public class AsyncLock : IDisposable
    {
        private readonly Task<IDisposable> _releaser;

        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public AsyncLock()
        {
            // The releaser task is built once and reused for every acquisition, so a free lock
            // costs no new allocation.
            _releaser = Task.FromResult<IDisposable>(new Releaser(this));
        }

        public Task<IDisposable> LockAsync() => LockAsync(CancellationToken.None);

        public Task<IDisposable> LockAsync(CancellationToken cancellationToken)
        {
            var wait = _semaphore.WaitAsync(cancellationToken);
            // When the wait finished synchronously, the cached task is returned directly.
            // Otherwise a continuation maps the finished wait to the same releaser.
            return wait.Status == TaskStatus.RanToCompletion
                ? _releaser
                : wait.ContinueWith((_, state) => (IDisposable)state, _releaser.Result, cancellationToken, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public void Dispose()
        {
            _semaphore?.Dispose();
        }

        private class Releaser : IDisposable
        {
            private readonly AsyncLock _toRelease;

            internal Releaser(AsyncLock toRelease)
            {
                _toRelease = toRelease;
            }

            public void Dispose()
            {
                // Releasing while no slot is held would exceed the semaphore's maximum of one and
                // throw.
                _toRelease._semaphore.Release();
            }
        }
    }
}
