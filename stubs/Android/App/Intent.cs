// Stands in for Android.Content.Intent: an action or target activity with extras.
using System;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
        ClearTask = 0x00008000,
        NoHistory = 0x40000000,
    }

    public partial class Intent : Java.Lang.Object
    {
        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            SetClass(packageContext, type);
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            TargetType = other.TargetType;
            Flags = other.Flags;
            Categories.UnionWith(other.Categories);
            if (other.extras != null)
                extras = new Bundle(other.extras);
        }

        Bundle extras;

        public string Action { get; set; }
        public Type TargetType { get; private set; }
        public ActivityFlags Flags { get; set; }

        public Bundle Extras => extras == null ? null : new Bundle(extras);

        Bundle Put()
        {
            return extras ??= new Bundle();
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            // The packageContext argument is ignored and only the type is kept, whereas Android
            // builds a component name from the context's package and the class.
            TargetType = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value) { Put().PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { Put().PutInt(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Put().PutBoolean(name, value); return this; }
        public Intent PutExtras(Bundle bundle) { if (bundle != null) Put().PutAll(bundle); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
    }
}
