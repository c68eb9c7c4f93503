// Stands in for Android.Content.Context and ContextWrapper: the app's handle on the phone.
using System;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual void StartActivity(Intent intent)
        {
            Android.App.ActivityStack.Start(this, intent);
        }

        public virtual void StartActivity(Type activityType)
        {
            StartActivity(new Intent(this, activityType));
        }
    }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper() { }

        public ContextWrapper(Context baseContext)
        {
            BaseContext = baseContext;
        }

        public Context BaseContext { get; protected set; }
    }
}
