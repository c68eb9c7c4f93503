// Stands in for the phone itself: Android's activity manager, main thread (looper) and window manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Stubs
{
    /// <summary>One simulated phone: its activity stack, main-thread queue, shown windows and data folder.</summary>
    public partial class Device
    {
        static readonly AsyncLocal<Device> current = new AsyncLocal<Device>();
        static Device fallback;

        /// <summary>The phone the calling code runs on (flows with async calls), else the process-wide one.</summary>
        public static Device Current
        {
            get => current.Value ?? LazyInitializer.EnsureInitialized(ref fallback, () => new Device());
            set
            {
                current.Value = value;
                Interlocked.CompareExchange(ref fallback, value, null);
            }
        }

        public Device(string dataDir = null)
        {
            DataDir = dataDir ?? Environment.GetEnvironmentVariable("ANDROID_DATA_DIR");
            if (string.IsNullOrEmpty(DataDir))
                DataDir = Path.Combine(AppContext.BaseDirectory, "data");
            SyncContext = new UiSynchronizationContext(this);
        }

        public string DataDir { get; }

        /// <summary>Activity titles that the manifest gives (android:label).</summary>
        public Dictionary<Type, string> Labels { get; } = new Dictionary<Type, string>();
        public Application Application { get; set; }
        public SynchronizationContext SyncContext { get; }

        /// <summary>Toasts and other one-off messages since the host last took them.</summary>
        public List<string> Messages { get; } = new List<string>();

        // ---- activities ----
        readonly List<Activity> activities = new List<Activity>();
        public IReadOnlyList<Activity> Activities => activities;
        public Activity TopActivity => activities.Count == 0 ? null : activities[activities.Count - 1];

        /// <summary>Raised for each intent that names no activity class (actions the phone has no app for).</summary>
        public event Action<Intent> UnhandledIntent;

        public Activity StartActivity(Context from, Intent intent)
        {
            if (intent.TargetType == null)
            {
                if (UnhandledIntent != null)
                    UnhandledIntent(intent);
                else
                    Messages.Add("no activity handles intent " + intent.Action);
                return null;
            }
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                var existing = activities.LastOrDefault(a => a.GetType() == intent.TargetType);
                if (existing != null)
                {
                    while (TopActivity != existing)
                        FinishActivity(TopActivity);
                    if ((intent.Flags & ActivityFlags.SingleTop) != 0)
                    {
                        existing.PerformPause();
                        existing.Intent = intent;
                        existing.PerformNewIntent(intent);
                        existing.PerformResume();
                        return existing;
                    }
                    FinishActivity(existing);
                }
            }
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                while (TopActivity != null)
                    FinishActivity(TopActivity);
            var previous = TopActivity;
            var activity = (Activity)Activator.CreateInstance(intent.TargetType, true);
            activity.Intent = intent;
            previous?.PerformPause();
            activities.Add(activity);
            activity.PerformCreate(null);
            if (activity.IsFinishing)
            {
                previous?.PerformResume();
                return activity;
            }
            activity.PerformStart();
            activity.PerformResume();
            previous?.PerformStop();
            if (previous != null && (previous.Intent?.Flags & ActivityFlags.NoHistory) != 0)
                FinishActivity(previous);
            return activity;
        }

        public void FinishActivity(Activity activity)
        {
            if (activity.IsFinishing && !activities.Contains(activity))
                return;
            activity.IsFinishing = true;
            if (!activities.Contains(activity))
                return;
            bool wasTop = TopActivity == activity;
            foreach (var dialog in Dialogs.Where(d => d.OwnerActivity == activity).ToList())
                Dialogs.Remove(dialog);
            if (Popup?.Owner == activity)
                Popup = null;
            if (wasTop)
                activity.PerformPause();
            activities.Remove(activity);
            if (wasTop && TopActivity != null)
            {
                TopActivity.PerformRestart();
                TopActivity.PerformResume();
            }
            activity.PerformStop();
            activity.PerformDestroy();
            activity.IsDestroyed = true;
        }

        // ---- windows shown above the activity ----
        public List<Dialog> Dialogs { get; } = new List<Dialog>();
        public Android.Widget.PopupMenu Popup { get; set; }
        View focus;

        /// <summary>The focused view of the window that takes touches (none when another window is on top).</summary>
        public View Focus
        {
            get => focus != null && focus.RootView == TopWindowView ? focus : null;
            set => focus = value;
        }

        /// <summary>The window that takes touches: the popup menu's, the top dialog's or the top activity's.</summary>
        public View TopWindowView
        {
            get
            {
                var dialog = TopDialog;
                if (dialog != null)
                    return dialog.Window.DecorView;
                return TopActivity?.Window.DecorView;
            }
        }

        /// <summary>True while the app waits on the user: a camera scan, a popup menu or a dialog with buttons.</summary>
        public bool WaitingForUser => PendingCameraScan != null || Popup != null || (TopDialog?.WaitsForUser ?? false);

        public Dialog TopDialog => Dialogs.LastOrDefault(d => d.OwnerActivity == null || d.OwnerActivity == TopActivity);

        // ---- scanner ----
        /// <summary>Hardware (host) scanners that take a scanned barcode; return true when they used it.</summary>
        public event Func<string, bool> Scanned;
        internal System.Threading.Tasks.TaskCompletionSource<string> PendingCameraScan;
        internal readonly Queue<string> QueuedScans = new Queue<string>();

        /// <summary>Feeds a barcode to whatever reads one: a waiting camera scan, a host scanner, or the focused text field.</summary>
        public string Scan(string barcode)
        {
            var pending = PendingCameraScan;
            if (pending != null)
            {
                PendingCameraScan = null;
                pending.TrySetResult(barcode);
                return "camera read " + barcode;
            }
            if (Scanned != null)
                foreach (Func<string, bool> handler in Scanned.GetInvocationList())
                    if (handler(barcode))
                        return "scanner read " + barcode;
            if (Focus is AndroidX.AppCompat.Widget.SearchView search && Focus.IsShown)
            {
                search.SetQuery(barcode + "\n", false); // the scanner clears the box before it types
                return "typed " + barcode + " into the focused search box";
            }
            if (Focus is Android.Widget.TextView field && Focus.IsShown)
            {
                field.Text = field.Text + barcode + "\n";
                return "typed " + barcode + " into the focused field";
            }
            QueuedScans.Enqueue(barcode);
            return "no scanner is reading; " + barcode + " is kept for the next camera scan";
        }

        /// <summary>The back key: closes the popup, camera or dialog on top, else tells the activity.</summary>
        public void Back()
        {
            if (Popup != null)
            {
                Popup.Dismiss();
                return;
            }
            if (PendingCameraScan != null)
            {
                var pending = PendingCameraScan;
                PendingCameraScan = null;
                pending.TrySetResult(null);
                return;
            }
            var dialog = TopDialog;
            if (dialog != null)
            {
                if (dialog.Cancelable)
                    dialog.Cancel();
                return;
            }
            TopActivity?.OnBackPressed();
        }

        /// <summary>What the phone shows: the top activity (title, menu, views) and the window over it.</summary>
        public string Render()
        {
            var text = new System.Text.StringBuilder();
            var activity = TopActivity;
            if (activity == null)
                return "(no activity: the app has closed)\n";
            text.Append("== ").Append(activity.GetType().Name).Append(' ').Append(View.Quote(activity.Title));
            if (activity.HasUpButton)
                text.Append(" [up: menu home]");
            text.Append('\n');
            var menu = (Android.Views.Menu)activity.OptionsMenu;
            if (menu.Items.Any(i => i.IsVisible))
                text.Append("menu: ").Append(menu.Describe()).Append('\n');
            (activity.ContentView ?? (View)activity.Window.DecorView).RenderChildren(text, 0);
            foreach (var dialog in Dialogs.Where(d => d.OwnerActivity == null || d.OwnerActivity == activity).ToList())
            {
                text.Append("-- dialog").Append(dialog.WaitsForUser ? "" : " (progress)").Append('\n');
                dialog.Window.DecorView.RenderChildren(text, 1);
            }
            if (Popup != null)
                text.Append("-- popup menu: ").Append(((Android.Views.Menu)Popup.Menu).Describe()).Append('\n');
            if (PendingCameraScan != null)
                text.Append("-- camera scanner open (scan <barcode> reads one, back cancels)\n");
            return text.ToString();
        }

        // ---- main thread ----
        readonly Queue<Action> queue = new Queue<Action>();
        int pendingAsync;

        public bool IsUiThread => SynchronizationContext.Current == SyncContext;

        public void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        public void PostDelayed(Action action, long delayMillis)
        {
            if (delayMillis <= 0)
            {
                Post(action);
                return;
            }
            Interlocked.Increment(ref pendingAsync);
            System.Threading.Tasks.Task.Delay((int)delayMillis).ContinueWith(_ =>
            {
                Post(action);
                Interlocked.Decrement(ref pendingAsync);
            });
        }

        /// <summary>Errors thrown by work on the main thread (the app would crash on a phone).</summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        /// <summary>
        /// Runs the main thread's queued work on the calling thread until it is idle: nothing queued, and
        /// no async handler still awaiting something that came in within busyQuietMs.
        /// </summary>
        public void RunUntilIdle(int quietMs = 100, int timeoutMs = 60000, int busyQuietMs = 3000)
        {
            var old = SynchronizationContext.Current;
            Current = this;
            SynchronizationContext.SetSynchronizationContext(SyncContext);
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            var lastWork = DateTime.UtcNow;
            try
            {
                while (DateTime.UtcNow < deadline)
                {
                    Action next = null;
                    lock (queue)
                    {
                        if (queue.Count == 0)
                        {
                            bool busy = Volatile.Read(ref pendingAsync) > 0 && !WaitingForUser
                                && (DateTime.UtcNow - lastWork).TotalMilliseconds < busyQuietMs;
                            Monitor.Wait(queue, busy ? 20 : quietMs);
                            if (queue.Count == 0 && !busy)
                            {
                                if (!LayoutPass())
                                    return;
                                continue;
                            }
                        }
                        if (queue.Count > 0)
                            next = queue.Dequeue();
                    }
                    if (next == null)
                        continue;
                    try
                    {
                        next();
                    }
                    catch (Exception e)
                    {
                        Crashes.Add(e);
                        Messages.Add("crash: " + e.GetType().Name + ": " + e.Message);
                    }
                    lastWork = DateTime.UtcNow;
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        /// <summary>Runs the action on the main thread, then everything it sets off, until idle.</summary>
        public void Run(Action action)
        {
            Post(action);
            RunUntilIdle();
        }

        /// <summary>Lays out lists whose data changed (as a frame would); true when any did.</summary>
        bool LayoutPass()
        {
            bool any = false;
            foreach (var root in WindowRoots())
            {
                try
                {
                    any |= root.LayoutDirty();
                }
                catch (Exception e)
                {
                    Crashes.Add(e);
                    Messages.Add("crash: " + e.GetType().Name + ": " + e.Message);
                }
            }
            return any;
        }

        IEnumerable<View> WindowRoots()
        {
            var top = TopActivity;
            if (top != null)
                yield return top.Window.DecorView;
            foreach (var dialog in Dialogs.ToList())
                yield return dialog.Window.DecorView;
        }

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            readonly Device device;
            public UiSynchronizationContext(Device device) { this.device = device; }
            public override void Post(SendOrPostCallback d, object state) => device.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override void OperationStarted() => Interlocked.Increment(ref device.pendingAsync);
            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref device.pendingAsync);
                lock (device.queue)
                    Monitor.PulseAll(device.queue);
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
