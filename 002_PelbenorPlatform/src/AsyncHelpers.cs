/*
 * Runs an async delegate to its end on the calling thread by installing a private synchronization
 * context whose queue that thread drains. RunSync posts the delegate, and Run executes queued
 * callbacks until the delegate's finally calls Complete. It then puts back the previous context
 * and rethrows any captured exception. The queue is the only shared state, and the delegate is
 * posted before Run starts pumping.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Pelbenor.Platform
{
    /// <summary>
    /// Runs an async method to its end on the calling thread (e.g. the UI thread): its continuations
    /// are run here, in a loop of their own, so the wait can't deadlock on the caller's context.
    /// </summary>
    public static class AsyncHelpers
    {
        public static T RunSync<T>(Func<Task<T>> task)
        {
            var oldContext = SynchronizationContext.Current;
            var context = new ExclusiveSynchronizationContext();
            // Installed before the delegate starts so its awaits capture this context and queue
            // their continuations here.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                T result = default;
                Exception error = null;
                // The async lambda becomes async void, so every exception is caught inside it.
                // Complete in finally lets Run return on success and on failure alike.
                context.Post(async _ =>
                {
                    try { result = await task(); }
                    catch (Exception e) { error = e; }
                    finally { context.Complete(); }
                }, null);
                // Blocks this thread, running callbacks in queue order until adding is completed
                // and the queue is empty.
                context.Run();
                if (error != null)
                {
                    // Rethrows with the original stack trace kept.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
                }
                return result;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldContext);
            }
        }

        private class ExclusiveSynchronizationContext : SynchronizationContext
        {
            private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Once CompleteAdding has run, Add throws, so late continuations go to the thread
                // pool instead.
                try { _queue.Add((d, state)); }
                catch (InvalidOperationException) { ThreadPool.QueueUserWorkItem(s => d(s), state); }
            }

            public override void Send(SendOrPostCallback d, object state) => throw new NotSupportedException("Send is not supported");

            public void Complete() => _queue.CompleteAdding();

            public void Run()
            {
                foreach (var (callback, state) in _queue.GetConsumingEnumerable())
                {
                    callback(state);
                }
            }

            /// <summary>
            /// Returns itself so copies share one queue.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
