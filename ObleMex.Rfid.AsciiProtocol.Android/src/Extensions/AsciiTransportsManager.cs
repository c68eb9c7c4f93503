/*
 * Fans Android pause and resume events out to every component that needs them.
 * AndroidLifecycleNone is a do-nothing lifecycle. The manager builds itself with a
 * BluetoothSecurity and adds a Bluetooth and a USB enumerator. Through the AddEnumerator override,
 * each enumerator that implements IAndroidLifecycle joins a locked list, as does the
 * BluetoothSecurity. OnPause and OnResume then call each entry in registration order while holding
 * the lock.
 */
using System.Collections.Generic;
using ObleMex.Rfid.AsciiProtocol.Platforms;
using ObleMex.Rfid.AsciiProtocol.Transport;
using Android.Content;
using System;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    public class AndroidLifecycleNone : IAndroidLifecycle
    {
        public void OnPause()
        {
        }

        public void OnResume(Context context)
        {
        }
    }

    public class AsciiTransportsManager : AsciiTransportsManagerBase, IAndroidLifecycle
    {
        private List<IAndroidLifecycle> lifecycles;
        private object syncLifecycles = new object();

        public AsciiTransportsManager()
            : base(new BluetoothSecurity())
        {
            this.lifecycles = new List<IAndroidLifecycle>();

            AddEnumerator(new AsciiTransportEnumeratorAndroidBluetooth());
            AddEnumerator(new AsciiTransportEnumeratorAndroidUsb());

            // The cast gives null if the base holds some other IBluetoothSecurity, and
            // RegisterLifecycle ignores null.
            RegisterLifecycle(this.BluetoothSecurity as BluetoothSecurity);
        }

        public void OnPause()
        {
            // Callbacks run inside the lock, so a registration from another thread waits until the
            // whole pass has finished.
            lock(this.syncLifecycles)
            { 
                foreach (var item in this.lifecycles)
                {
                    item.OnPause();
                }
            }
        }

        public void OnResume(Context context)
        {
            lock (this.syncLifecycles)
            {
                foreach (var item in this.lifecycles)
                {
                    item.OnResume(context);
                }
            }
        }

        public void RegisterLifecycle(IAndroidLifecycle lifecycle)
        {
            if (lifecycle != null)
            {
                // Registering the manager with itself would make OnPause and OnResume call
                // themselves without end, so it is refused.
                if (lifecycle == this)
                {
                    throw new System.InvalidOperationException("do not add the AsciiTransportManager to itself");
                }
                lock (this.syncLifecycles)
                {
                    // Duplicates are skipped, so each lifecycle gets exactly one call per pause or
                    // resume.
                    if (!this.lifecycles.Contains(lifecycle))
                    {
                        this.lifecycles.Add(lifecycle);
                    }
                }
            }
        }

        public void UnregisterLifecycle(IAndroidLifecycle lifecycle)
        {
            // Removing an entry that was never registered, or null, does nothing.
            lock (this.syncLifecycles)
            {
                if (this.lifecycles.Contains(lifecycle))
                {
                    this.lifecycles.Remove(lifecycle);
                }
            }
        }

        protected override void AddEnumerator(IAsciiTransportEnumerator2 enumerator)
        {
            base.AddEnumerator(enumerator);

            // Enumerators that do not implement IAndroidLifecycle give null here and are not
            // registered.
            RegisterLifecycle(enumerator as IAndroidLifecycle);
        }
    }
}
