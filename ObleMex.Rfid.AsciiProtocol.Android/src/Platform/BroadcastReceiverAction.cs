/*
 * Adapts Android broadcast receivers to a delegate. BroadcastReceiverAction forwards each
 * OnReceive to the supplied action. BroadcastReceiverRegisteredAction also tracks whether it is
 * registered and which context it used, so Register and Unregister can be called repeatedly in any
 * order. It registers either with the stored context or, if chosen at construction, with that
 * context's application context. Disposing it unregisters it.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace ObleMex.Rfid.AsciiProtocol.Platform
{
    public class BroadcastReceiverAction : BroadcastReceiver
    {
        private Action<Context, Intent> broadcastReceivedAction;

        public BroadcastReceiverAction(Action<Context, Intent> broadcastReceivedAction)
        {
            // Rejecting null here means OnReceive never calls a missing action.
            if (broadcastReceivedAction == null)
            {
                throw new ArgumentNullException("broadcastReceivedAction");
            }
            this.broadcastReceivedAction = broadcastReceivedAction;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            broadcastReceivedAction(context, intent);
        }

    }

    public class BroadcastReceiverRegisteredAction : BroadcastReceiverAction, IDisposable
    {
        private bool disposed;

        public BroadcastReceiverRegisteredAction( Action<Context, Intent> broadcastReceivedAction
                                                , bool useApplicationContext = false)
            : base(broadcastReceivedAction)
        {
            IsRegistered = false;
            UseApplicationContext = useApplicationContext;
        }

        public bool IsRegistered { get; private set; }

        public bool UseApplicationContext { get; private set; }

        public Context Context { get; private set; }

        public void ProvideContext(Context activityContext)
        {
            // The context is frozen while registered, so Unregister always uses the context the
            // receiver was registered with.
            if (!this.IsRegistered)
            {
                this.Context = activityContext;
            }
        }


        public void Register(Context activityContext, IntentFilter filter)
        {
            // Unregistering first frees ProvideContext to accept the new context.
            this.Unregister();
            ProvideContext(activityContext);
            Register(filter);
        }

        public void Register(IntentFilter filter)
        {
            this.Unregister();
            ReceiverContext.RegisterReceiver(this, filter);
            IsRegistered = true;
        }

        public void Unregister()
        {
            // Calling this when not registered does nothing, so a pause before any resume is
            // harmless.
            if (IsRegistered)
            {
                ReceiverContext.UnregisterReceiver(this);
                IsRegistered = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Unregister();
                }

                this.disposed = true;
            }
        }

        private Context ReceiverContext
        {
            get
            {
                // Both choices depend on Context having been provided first through ProvideContext
                // or Register(Context, IntentFilter).
                return (this.UseApplicationContext) ? Context.ApplicationContext : this.Context;
            }
        }
    }


}
