/*
 * Queues an action onto a WPF dispatcher's thread at a chosen dispatcher priority and returns
 * without waiting for it; the shorter overload forwards with CancellationToken.None.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

using Microsoft.VisualStudio.Threading;

namespace EvneVex.UI.Extensions
{
    public static class JoinableTaskFactoryExtensions
    {
        public static void RunOnUIThreadWithPriority(this JoinableTaskFactory joinableTaskFactory, Dispatcher dispatcher, DispatcherPriority priority, Action action)
        {
            joinableTaskFactory.RunOnUIThreadWithPriority(dispatcher, priority, action, CancellationToken.None);
        }

        public static void RunOnUIThreadWithPriority(this JoinableTaskFactory joinableTaskFactory, Dispatcher dispatcher, DispatcherPriority priority, Action action, CancellationToken cancellationToken)
        {
            JoinableTaskFactory prioritizedJtf = joinableTaskFactory.WithPriority(dispatcher, priority);
            // The returned JoinableTask is not kept, so the caller can neither await it nor
            // observe an exception thrown by the action.
            prioritizedJtf.RunAsync(async () =>
            {
                await Task.Yield();
                // A cancelled token stops the work here, before the action runs.
                await prioritizedJtf.SwitchToMainThreadAsync(cancellationToken);
                action();
            });
        }
    }
}
