using System.Threading;
using Microsoft.VisualStudio.Threading;

namespace EvneVex.Utility
{
    public static class AsyncLazyExtensions
    {
        public static T GetValue<T>(this AsyncLazy<T> lazy, JoinableTaskFactory joinableTaskFactory)
        {
            return lazy.GetValue(joinableTaskFactory, CancellationToken.None);
        }

        /// <summary>
        /// Blocks until the value is available. If the factory has already finished, the result is
        /// read directly. Otherwise the wait goes through the JoinableTaskFactory, so any
        /// main-thread work the factory needs can still run.
        /// </summary>
        public static T GetValue<T>(this AsyncLazy<T> lazy, JoinableTaskFactory joinableTaskFactory, CancellationToken cancellationToken)
        {
            Microsoft.Requires.NotNull(lazy, nameof(lazy));
            Microsoft.Requires.NotNull(joinableTaskFactory, nameof(joinableTaskFactory));

            if (lazy.IsValueFactoryCompleted)
            {
                // This extension method works in any context or none.
                return lazy.GetValueAsync(cancellationToken).GetAwaiter().GetResult();
            }
            else
            {
                // Let the jtf execute in the correct context if it has to/can
                return joinableTaskFactory.Run(() => lazy.GetValueAsync(cancellationToken));
            }
        }
    }
}
