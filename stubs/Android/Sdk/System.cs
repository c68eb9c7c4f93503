// Stands in for Android.OS (Build, Handler, Looper), Android.Manifest, Android.Provider.Settings, Android.Content.PM, Android.Runtime.ResourceIdManager, Java.Util.UUID and Java.Lang exceptions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Android.OS
{
	/// <summary>
	/// Only Q and S are named here; Android's enum names every API level.
	/// </summary>
	public enum BuildVersionCodes
	{
		Q = 29,
		S = 31,
	}

	public static partial class Build
	{
		public static partial class VERSION
		{
			/// <summary>The phone's API level, from env ANDROID_SDK_INT (default 33).</summary>
			public static BuildVersionCodes SdkInt =>
				(BuildVersionCodes)(int.TryParse(Environment.GetEnvironmentVariable("ANDROID_SDK_INT"), out var level) ? level : 33);
		}
	}

	public sealed partial class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new Looper();
	}

	public partial class Handler : Java.Lang.Object
	{
		/// <summary>
		/// The looper is ignored; Android's Handler runs posted actions on that looper's thread,
		/// here the main thread.
		/// </summary>
		public Handler(Looper looper) { }

		/// <summary>Runs the action once after the delay on a pool thread.</summary>
		public bool PostDelayed(Action action, long delayMillis)
		{
			Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => action());
			return true;
		}
	}
}

namespace Android
{
	public static partial class Manifest
	{
		public static partial class Permission
		{
			public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
			public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
			public const string Bluetooth = "android.permission.BLUETOOTH";
		}
	}
}

namespace Android.Provider
{
	public static partial class Settings
	{
		public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
	}
}

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	public partial class ApplicationInfo : Java.Lang.Object
	{
		public bool Enabled { get; internal set; }
	}

	public partial class PackageInfo : Java.Lang.Object
	{
	}

	public partial class ResolveInfo : Java.Lang.Object
	{
	}

	/// <summary>
	/// Installed packages come from env ANDROID_PACKAGES ("name;name:disabled;..."); broadcast receivers are
	/// the ones registered in this process.
	/// </summary>
	public partial class PackageManager : Java.Lang.Object
	{
		internal static PackageManager Instance { get; } = new PackageManager();

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name) { }
		}

		static Dictionary<string, bool> Installed() =>
			(Environment.GetEnvironmentVariable("ANDROID_PACKAGES") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
				.Select(p => p.Split(':')).ToDictionary(p => p[0], p => !(p.Length > 1 && p[1] == "disabled"));

		public PackageInfo GetPackageInfo(string packageName, int flags) =>
			Installed().ContainsKey(packageName) ? new PackageInfo() : throw new NameNotFoundException(packageName);

		public ApplicationInfo GetApplicationInfo(string packageName, int flags) =>
			Installed().TryGetValue(packageName, out var enabled) ? new ApplicationInfo { Enabled = enabled } : throw new NameNotFoundException(packageName);

		/// <summary>
		/// Receivers registered at run time count here, and one blank ResolveInfo stands for all of
		/// them; Android lists only receivers declared in installed manifests, one entry each.
		/// </summary>
		public IList<ResolveInfo> QueryBroadcastReceivers(Intent intent, int flags) =>
			Context.HasReceiver(intent) ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
	}
}

namespace Android.Runtime
{
	public static partial class ResourceIdManager
	{
		/// <summary>
		/// Does nothing here, whereas Xamarin.Android's ResourceIdManager updates the app's
		/// Resource id values.
		/// </summary>
		public static void UpdateIdValues() { }
	}
}

namespace Java.Util
{
	public sealed partial class UUID : Java.Lang.Object
	{
		readonly Guid value;

		UUID(Guid value) { this.value = value; }

		/// <summary>
		/// A malformed string throws FormatException from Guid.Parse, where Java's UUID.fromString
		/// throws IllegalArgumentException; Guid.Parse also accepts forms such as braces that Java
		/// rejects.
		/// </summary>
		public static UUID FromString(string name) => new UUID(Guid.Parse(name));

		public override string ToString() => value.ToString();
	}
}

namespace Java.Lang
{
	public partial class SecurityException : System.Exception
	{
		public SecurityException(string message) : base(message) { }
	}

	public partial class IllegalArgumentException : System.Exception
	{
		public IllegalArgumentException(string message) : base(message) { }
	}
}
