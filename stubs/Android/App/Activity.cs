// Stands in for Android.App.Activity and Application: one screen with its lifecycle, window, content views and options menu.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Stubs;
using Android.Views;
using Android.Widget;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }
}

namespace Android.Views
{
    public partial class ContextThemeWrapper : ContextWrapper
    {
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        StateVisible = 4,
    }

    /// <summary>A window: the root view that an activity or dialog draws into.</summary>
    public partial class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            DecorView = new FrameLayout(context);
        }

        public View DecorView { get; }

        /// <summary>
        /// Does nothing in this stub, unlike Android, where the mode decides whether the soft
        /// keyboard shows for the window.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public partial class Activity : ContextThemeWrapper
    {
        Window window;
        string title;
        Android.Views.Menu optionsMenu;

        public virtual Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public Application Application => Application.Context as Application;
        public Window Window => window ??= new Window(this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        /// <summary>The activity's title; by default its [Activity] Label, its manifest label or its class name.</summary>
        public virtual string Title
        {
            get => title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label
                ?? (Device.Current.Labels.TryGetValue(GetType(), out var label) ? label : GetType().Name);
            set
            {
                title = value;
                OnTitleChanged(value);
            }
        }

        internal virtual void OnTitleChanged(string value) { }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        // Lifecycle as the activity manager drives it; the hooks let the fragment host follow.
        internal void PerformCreate(Bundle state) { OnCreate(state); DispatchState(2); }
        internal void PerformStart() { OnStart(); DispatchState(3); }
        internal void PerformRestart() { OnRestart(); PerformStart(); }
        internal void PerformResume() { OnResume(); OnPostResume(); DispatchState(4); }
        internal void PerformPause() { DispatchState(3); OnPause(); }
        internal void PerformStop() { DispatchState(2); OnStop(); }
        internal void PerformDestroy() { DispatchState(0); OnDestroy(); }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal virtual void DispatchState(int state) { }

        public ViewGroup ContentView { get; private set; }

        public virtual void SetContentView(int layoutResId)
        {
            SetContentView(LayoutInflater.Inflate(layoutResId, null, false));
        }

        public virtual void SetContentView(View view)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            ContentView = new FrameLayout(this) { Id = Android.Resource.Id.Content };
            ContentView.AddView(view);
            decor.AddView(ContentView);
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public virtual void Finish()
        {
            Device.Current.FinishActivity(this);
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void RunOnUiThread(Action action)
        {
            var device = Device.Current;
            if (device.IsUiThread)
                action();
            else
                device.Post(action);
        }

        // ---- options menu ----
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void InvalidateOptionsMenu()
        {
            optionsMenu = null;
        }

        /// <summary>The options menu as the action bar would show it, made on first use.</summary>
        public IMenu OptionsMenu
        {
            get
            {
                if (optionsMenu == null)
                {
                    optionsMenu = new Android.Views.Menu(this);
                    if (OnCreateOptionsMenu(optionsMenu))
                        CreateFragmentMenus(optionsMenu);
                    OnPrepareOptionsMenu(optionsMenu);
                }
                return optionsMenu;
            }
        }

        internal virtual void CreateFragmentMenus(IMenu menu) { }
        internal virtual bool FragmentsItemSelected(IMenuItem item) => false;

        /// <summary>Picks an options menu item, as a touch on the action bar does.</summary>
        public bool PerformOptionsItemSelected(IMenuItem item)
        {
            return OnOptionsItemSelected(item) || FragmentsItemSelected(item);
        }

        /// <summary>True when the action bar shows the Up (home) button.</summary>
        public virtual bool HasUpButton => false;
    }

    public partial class Application : ContextWrapper
    {
        public Application() { }

        /// <summary>
        /// Ignores both arguments in this stub, unlike Xamarin.Android, where this constructor
        /// wraps an existing Java object using the given handle and ownership.
        /// </summary>
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>The app-wide context.</summary>
        public static new Context Context
        {
            get
            {
                var device = Device.Current;
                return device.Application ??= new Application();
            }
        }

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }
    }
}
