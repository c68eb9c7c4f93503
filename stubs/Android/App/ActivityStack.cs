// Stands in for Android's activity manager and main thread: starts, stacks and finishes activities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;

namespace Android.App
{
    public static partial class ActivityStack
    {
        static readonly List<Activity> activities = new List<Activity>();

        /// <summary>Activities from the bottom (first started) to the top (shown).</summary>
        public static IReadOnlyList<Activity> Activities => activities;
        public static Activity Top => activities.Count == 0 ? null : activities[activities.Count - 1];

        /// <summary>Raised with the intent of each action intent that no activity handles.</summary>
        public static event Action<Intent> UnhandledIntent;

        public static Activity Start(Context from, Intent intent)
        {
            if (intent.TargetType == null)
            {
                UnhandledIntent?.Invoke(intent);
                return null;
            }
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                var existing = activities.LastOrDefault(a => a.GetType() == intent.TargetType);
                if (existing != null)
                {
                    while (Top != existing)
                        Finish(Top);
                    if ((intent.Flags & ActivityFlags.SingleTop) != 0)
                    {
                        existing.Intent = intent;
                        existing.PerformNewIntent(intent);
                        return existing;
                    }
                    Finish(existing);
                }
            }
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                while (Top != null)
                    Finish(Top);
            var previous = Top;
            var activity = (Activity)Activator.CreateInstance(intent.TargetType, true);
            activity.Intent = intent;
            previous?.PerformPause();
            activities.Add(activity);
            activity.PerformCreate(null);
            if (activity.IsFinishing)
                return activity;
            activity.PerformStart();
            activity.PerformResume();
            previous?.PerformStop();
            return activity;
        }

        public static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
                return;
            activity.IsFinishing = true;
            bool wasTop = Top == activity;
            activities.Remove(activity);
            if (wasTop)
                activity.PerformPause();
            if (wasTop && Top != null)
            {
                Top.PerformStart();
                Top.PerformResume();
            }
            activity.PerformStop();
            activity.PerformDestroy();
            activity.IsDestroyed = true;
        }
    }

    /// <summary>The phone's main (UI) thread: a queue of work that the host pumps.</summary>
    public static partial class UiThread
    {
        static readonly Queue<Action> queue = new Queue<Action>();
        static int running;
        static int pendingAsync;

        public static readonly SynchronizationContext Context = new UiSynchronizationContext();

        public static void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Runs queued work on the calling thread until nothing is queued or pending for quietMs.</summary>
        public static void RunUntilIdle(int quietMs = 150, int timeoutMs = 30000, int busyQuietMs = 1500)
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            var lastWork = DateTime.UtcNow;
            try
            {
                running++;
                while (DateTime.UtcNow < deadline)
                {
                    Action next = null;
                    lock (queue)
                    {
                        if (queue.Count == 0)
                        {
                            // Async handlers still awaiting (I/O, delays) keep the phone busy for a while.
                            bool busy = Volatile.Read(ref pendingAsync) > 0
                                && (DateTime.UtcNow - lastWork).TotalMilliseconds < busyQuietMs;
                            Monitor.Wait(queue, busy ? 50 : quietMs);
                            if (queue.Count == 0 && !(busy && Volatile.Read(ref pendingAsync) > 0))
                                return;
                        }
                        if (queue.Count > 0)
                            next = queue.Dequeue();
                    }
                    if (next != null)
                    {
                        next();
                        lastWork = DateTime.UtcNow;
                    }
                }
            }
            finally
            {
                running--;
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        /// <summary>Runs the action on the UI thread (the caller) and then everything it sets off.</summary>
        public static void Run(Action action, int quietMs = 150)
        {
            Post(action);
            RunUntilIdle(quietMs);
        }

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override void OperationStarted() => Interlocked.Increment(ref pendingAsync);
            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref pendingAsync);
                lock (queue)
                    Monitor.PulseAll(queue);
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
