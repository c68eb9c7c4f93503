// Stands in for Android's broadcast machinery: BroadcastReceiver, IntentFilter, PendingIntent and the Context receiver registry.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;

namespace Android.Content
{
	public abstract partial class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);

		public override void Dispose()
		{
			Dispose(true);
			base.Dispose();
		}

		protected virtual void Dispose(bool disposing) { }
	}

	public partial class IntentFilter : Java.Lang.Object
	{
		readonly List<string> actions = new List<string>();
		readonly List<string> categories = new List<string>();

		public IntentFilter() { }

		public IntentFilter(string action) { AddAction(action); }

		public int Priority { get; set; }

		public void AddAction(string action) => actions.Add(action);

		public void AddCategory(string category) => categories.Add(category);

		/// <summary>Android's rule: the action must be listed, and so must each category of the intent.</summary>
		public bool Matches(Intent intent) => intent.Action != null && actions.Contains(intent.Action) && intent.Categories.All(categories.Contains);
	}

	public abstract partial class Context
	{
		public const string UsbService = "usb";
		public const string BluetoothService = "bluetooth";

		static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();

		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (receivers)
				receivers.Add((this, receiver, filter));
			// This stub always returns null; Android returns the current sticky broadcast that
			// matches the filter, if there is one.
			return null;
		}

		/// <summary>Like Android, unregistering a receiver that is not registered throws.</summary>
		public virtual void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (receivers)
			{
				if (receivers.RemoveAll(r => r.Receiver == receiver) == 0)
					throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
			}
		}

		/// <summary>Delivers the intent to each matching receiver, highest priority first, on the caller's thread.</summary>
		public virtual void SendBroadcast(Intent intent)
		{
			List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> matching;
			lock (receivers)
				matching = receivers.Where(r => r.Filter.Matches(intent)).OrderByDescending(r => r.Filter.Priority).ToList();
			foreach (var r in matching)
				r.Receiver.OnReceive(r.Context, new Intent(intent));
		}

		internal static bool HasReceiver(Intent intent)
		{
			lock (receivers)
				return receivers.Any(r => r.Filter.Matches(intent));
		}

		/// <summary>
		/// Only the USB and Bluetooth names give a service here; every other name gives null,
		/// including ones Android serves.
		/// </summary>
		public virtual Java.Lang.Object GetSystemService(string name) => name switch
		{
			UsbService => Android.Hardware.Usb.UsbManager.Instance,
			BluetoothService => Android.Bluetooth.BluetoothAdapter.DefaultAdapter,
			_ => null,
		};

		public virtual PackageManager PackageManager => PackageManager.Instance;

		/// <summary>Runtime permissions: those named in env ANDROID_DENIED_PERMISSIONS (';'-separated) are refused, the rest granted.</summary>
		public virtual Permission CheckSelfPermission(string permission) =>
			IsDenied(permission) ? Permission.Denied : Permission.Granted;

		internal static bool IsDenied(string permission) =>
			(Environment.GetEnvironmentVariable("ANDROID_DENIED_PERMISSIONS") ?? "").Split(';').Contains(permission);
	}

	public partial class Intent
	{
		public const string CategoryDefault = "android.intent.category.DEFAULT";

		internal readonly HashSet<string> Categories = new HashSet<string>();

		public Intent AddCategory(string category) { Categories.Add(category); return this; }

		/// <summary>
		/// The package is not recorded, so delivery is not limited to it as it is on Android.
		/// </summary>
		public Intent SetPackage(string packageName) => this;

		public Intent PutExtra(string name, Java.Lang.Object value) { Put().PutParcelable(name, value); return this; }
		public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);
	}
}

namespace Android.OS
{
	public partial class Bundle
	{
		public void PutParcelable(string key, Java.Lang.Object value) => values[key] = value;
		public Java.Lang.Object GetParcelable(string key) => Get(key) as Java.Lang.Object;
	}
}

namespace Android.App
{
	using Android.Content;

	[Flags]
	public enum PendingIntentFlags
	{
		Immutable = 0x04000000,
		Mutable = 0x02000000,
	}

	/// <summary>A broadcast to be sent later by someone else (here the USB service), with extras that sender adds unless it is immutable.</summary>
	public sealed partial class PendingIntent : Java.Lang.Object
	{
		Context context;
		Intent intent;
		PendingIntentFlags flags;

		/// <summary>
		/// The request code is ignored and each call makes a new object; Android hands back the
		/// existing PendingIntent when an equal intent and request code were used before.
		/// </summary>
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
			new PendingIntent { context = context, intent = intent, flags = flags };

		/// <summary>
		/// The code and fillInContext arguments are unused here; Android passes code on as the
		/// broadcast's result code.
		/// </summary>
		public void Send(Context fillInContext, int code, Intent fillIn)
		{
			var sent = new Intent(intent);
			if (fillIn?.Extras != null && !flags.HasFlag(PendingIntentFlags.Immutable))
				sent.PutExtras(fillIn.Extras);
			context.SendBroadcast(sent);
		}
	}
}
