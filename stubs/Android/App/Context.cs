// Stands in for Android.Content.Context and ContextWrapper: the app's handle on the phone (resources, preferences, activities).
using System;
using Android.Content.Res;
using Android.Stubs;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    public abstract partial class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual Resources Resources => Resources.Instance;

        public virtual void StartActivity(Intent intent)
        {
            Device.Current.StartActivity(this, intent);
        }

        public virtual void StartActivity(Type activityType)
        {
            StartActivity(new Intent(this, activityType));
        }

        public string GetString(int resId) => Resources.GetString(resId);
        public Android.Graphics.Color GetColor(int id) => Resources.GetColor(id);
        public ColorStateList GetColorStateList(int id) => Resources.GetColorStateList(id);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The mode argument is ignored in this stub, which opens the preferences by name
            // alone.
            return SharedPreferences.Open(name);
        }
    }

    public partial class ContextWrapper : Context
    {
    }
}
