// Stands in for Android.App.Activity: one screen with its lifecycle, run by ActivityStack.
using System;
using Android.Content;
using Android.OS;

namespace Android.Views
{
    public partial class ContextThemeWrapper : ContextWrapper
    {
    }
}

namespace Android.App
{
    public partial class Activity : Android.Views.ContextThemeWrapper
    {
        public virtual Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public Activity Parent => null;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public virtual void Finish()
        {
            ActivityStack.Finish(this);
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void RunOnUiThread(Action action)
        {
            UiThread.Post(action);
        }
    }

    public partial class Application : ContextWrapper
    {
        static Context context;

        /// <summary>The app-wide context.</summary>
        public static new Context Context
        {
            get => context ??= new Application();
            set => context = value;
        }

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }
    }
}
