/*
 * Runs a bundle UI with no window by supplying its own SynchronizationContext, which executes
 * queued callbacks on a single thread. InitializeSynchronizationContext creates the context bound
 * to the calling thread. Run then blocks that thread in the pump, and Stop sets CompleteEvent so
 * the pump returns. Callbacks posted or sent from other threads are queued and run in order by the
 * pump, while a Send from the owning thread runs at once after the work queued ahead of it.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace EvneVex.BundleApplicationFramework
{
    /// <summary>
    /// A base class that uses the BAF core but without a UI
    /// </summary>
    public abstract class UILessBundleUIBase : BundleUIBase
    {
        private SingleThreadedSynchronizationContext _syncContext;

        /// <summary>
        /// Manual reset, so once Stop signals it the event stays set and any later pump wait ends
        /// at once.
        /// </summary>
        protected EventWaitHandle CompleteEvent { get; } = new EventWaitHandle(false, EventResetMode.ManualReset);

        public override SynchronizationContext InitializeSynchronizationContext()
        {
            // Must be called before Run, which dereferences _syncContext, and the new context is
            // tied to whichever thread calls this method.
            this._syncContext = new SingleThreadedSynchronizationContext();

            return this._syncContext;
        }

        public override void Run()
        {
            this._syncContext.Pump(this.CompleteEvent);
        }

        public override void Stop()
        {
            this.CompleteEvent.Set();
        }

        /// <summary>
        /// This uses the main thread as the only thread and implements a pump similar to those found in WPF and WinForms
        /// </summary>
        class SingleThreadedSynchronizationContext : SynchronizationContext
        {
            private readonly Thread _thread;
            /// <summary>
            /// Auto reset, so one wake-up covers any number of enqueues, because the pump drains
            /// the whole queue each time it wakes.
            /// </summary>
            private readonly EventWaitHandle _workAvailable = new EventWaitHandle(false, EventResetMode.AutoReset);
            private readonly ConcurrentQueue<SingleThreadedMessage> _queue = new ConcurrentQueue<SingleThreadedMessage>();

            /// <summary>
            /// Binds the context to the constructing thread, which Send then treats as the pump's
            /// own thread.
            /// </summary>
            public SingleThreadedSynchronizationContext()
                : this(Thread.CurrentThread)
            {
            }

            public SingleThreadedSynchronizationContext(Thread thread)
            {
                this._thread = thread;
            }

            public void Pump(WaitHandle completeEvent)
            {
                // WaitAny returns the lowest signaled index. If work and completion are both
                // signaled, index 0 wins and the queue is drained once more before a later wait
                // sees completeEvent.
                bool complete = false;
                do
                {
                    while (this._queue.TryDequeue(out SingleThreadedMessage message))
                    {
                        message.Process();
                    }

                    // Wait for any signaled "work" events, or a non-"work" event being complete.
                    int index = WaitHandle.WaitAny(new WaitHandle[] { this._workAvailable, completeEvent });

                    // Exit the message loop if it's a complete event
                    complete = index == 1; // my "completeEvent" is in position 1.
                } while (!complete);
            }

            /// <summary>
            /// Post does not wait; the callback runs on the pump thread at the pump's next drain.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                this.AddMessage(new SingleThreadedMessage(callback, state));
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                // On the owning thread the callback is run directly, because waiting on an event
                // there would block the only thread that can process the queue.
                if (this._thread == Thread.CurrentThread)
                {
                    // Clear out the queue first, then pump the synchronous request
                    SingleThreadedMessage msg = this.AddMessage(new SingleThreadedMessage(callback, state));
                    while (this._queue.TryDequeue(out SingleThreadedMessage nextMessage))
                    {
                        // Stop clearing out the queue once we get to our synchronous message
                        if (nextMessage == msg)
                        {
                            break;
                        }
                        nextMessage.Process();
                    }

                    // Running it here rather than through the pump makes it execute after
                    // everything enqueued ahead of it and before anything enqueued after it.
                    msg.Process();
                }
                else
                {
                    // From another thread the caller blocks until the pump processes the message
                    // and Process sets this event, and the using block disposes the event once
                    // Wait returns.
                    using (ManualResetEventSlim reset = new ManualResetEventSlim())
                    {
                        this.AddMessage(new SingleThreadedMessage(callback, state, reset));
                        reset.Wait();
                    }
                }
            }

            /// <summary>
            /// Setting _workAvailable after the enqueue ensures a pump waiting in WaitAny wakes up
            /// and finds the new message.
            /// </summary>
            private SingleThreadedMessage AddMessage(SingleThreadedMessage message)
            {
                this._queue.Enqueue(message);
                this._workAvailable.Set();

                return message;
            }

            class SingleThreadedMessage
            {
                private readonly SendOrPostCallback _callback;
                private readonly object _state;
                /// <summary>
                /// Null for Post and for a Send on the owning thread, so only a cross-thread Send
                /// waits on it.
                /// </summary>
                private readonly ManualResetEventSlim _processed;

                public SingleThreadedMessage(SendOrPostCallback callback, object state, ManualResetEventSlim reset = null)
                {
                    this._callback = callback;
                    this._state = state;
                    this._processed = reset;
                }

                public void Process()
                {
                    // The callback runs before the event is set, so a cross-thread Send returns
                    // only after the callback has finished.
                    this._callback.Invoke(this._state);
                    this._processed?.Set();
                }
            }
        }
    }
}
