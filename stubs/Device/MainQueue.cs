// Part of the stand-in device: the main thread's message queue, like Android's Looper. Callbacks
// and await continuations are posted here and run after the current call returns.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace StandIn
{
    public class MainQueue : SynchronizationContext
    {
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private readonly SemaphoreSlim signal = new SemaphoreSlim(0);
        private int outstanding;

        public Action<Exception> OnError { get; set; }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Async void methods count as work in flight until they return.</summary>
        public override void OperationStarted() => Interlocked.Increment(ref outstanding);
        public override void OperationCompleted() { Interlocked.Decrement(ref outstanding); signal.Release(); }

        public void Enqueue(Action action)
        {
            queue.Enqueue(action);
            signal.Release();
        }

        /// <summary>Runs everything posted, waiting up to the given time for work in flight.</summary>
        public void Drain(TimeSpan maxWait)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                var deadline = DateTime.UtcNow + maxWait;
                while (true)
                {
                    while (queue.TryDequeue(out var action))
                    {
                        try { action(); }
                        catch (Exception ex) { OnError?.Invoke(ex); }
                    }
                    if (Volatile.Read(ref outstanding) <= 0) break;
                    var remaining = deadline - DateTime.UtcNow;
                    if (remaining <= TimeSpan.Zero) break;
                    signal.Wait(remaining);
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        /// <summary>Runs an action on the main thread now, with this queue as the context.</summary>
        public void Run(Action action)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try { action(); }
            catch (Exception ex) { OnError?.Invoke(ex); }
            finally { SetSynchronizationContext(previous); }
        }
    }
}
