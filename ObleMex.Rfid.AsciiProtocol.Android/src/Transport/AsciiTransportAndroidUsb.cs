using System;
using System.Threading.Tasks;
using Android.Hardware;
using Android.Hardware.Usb;
using ObleMex.Rfid.AsciiProtocol.Platforms;
using ObleMex.Rfid.AsciiProtocol.Transports;

namespace ObleMex.Rfid.AsciiProtocol.Transport
{
    /// <summary>
    /// Transport for one USB reader, keyed by its USB serial number rather than the device name,
    /// which can change on re-attach.
    /// </summary>
    public class AsciiTransportAndroidUsb : AsciiTransport
    {
        public AsciiTransportAndroidUsb(UsbDevice device, string usbSerialNumber, Func<UsbDevice, Task<IAsciiConnection>> connectAsync) : base(PhysicalTransport.Usb, usbSerialNumber)
        {
            Device = device;
            DisplayName = "CYNENIA Reader: " + usbSerialNumber;
            DisplayInfoLine = "USB Serial Port";
            // The connector is held weakly so a transport does not keep its enumerator alive; once
            // that is collected, connecting yields null.
            weakConnectAsync = new WeakReference<Func<UsbDevice, Task<IAsciiConnection>>>(connectAsync);
        }
        /// <summary>
        /// The associated UsbDevice
        /// </summary>
        public UsbDevice Device { get; set; }

        readonly WeakReference<Func<UsbDevice, Task<IAsciiConnection>>> weakConnectAsync;

        protected override async Task<IAsciiConnection> CreateConnectionAsync()
        {
            if (weakConnectAsync.TryGetTarget(out var connectAsync))
            {
                return await connectAsync(Device);
            }
            else
            {
                // Callers get null rather than an exception when the connector is gone.
                return null;
            }
        }

        /// <summary>
        /// Merges values from another transport into this one!!
        /// - this is an UPDATE operation - only supports the same type of transport
        /// It is up to the derived class to ensure it overrides values in this
        /// </summary>
        /// <param name="transport"></param>
        public override void Merge(AsciiTransport transport)
        {
            // Only the UsbDevice is taken over; identity and display text stay as built from the
            // serial number.
            if (!(transport is AsciiTransportAndroidUsb transportUsb))
            {
                throw new ArgumentException("Attempting to merge USB and non-USB transport");
            }

            Device = transportUsb.Device;
        }

        public override string ToString()
        {
            // Device must be non-null here or this throws.
            return $"{base.ToString()}, {Device.DeviceName}";
        }
    }
}
