// Stand-in for Android.OS, Android.Content(.PM), Android.Content.Res and Android.Manifest
// (Mono.Android): Bundle, Build.VERSION.SdkInt, Intent, the Permission enum and the permission
// names, the activity attribute enums, the asset manager (reading the app's Assets folder) and
// the configuration's locale.
using System;
using System.IO;
using Android.Device;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes
	{
		O = 26,
		OMr1 = 27,
		P = 28,
		Q = 29,
		R = 30
	}

	public static class Build
	{
		/// <summary>
		/// Fixed at R here, whereas Android's Build.VERSION.SdkInt reports the API level of the
		/// device the app runs on.
		/// </summary>
		public static class VERSION
		{
			/// <summary>This phone runs Android 11.</summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
		}
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string Bluetooth = "android.permission.BLUETOOTH";
			public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
		}
	}
}

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1
	}
}

namespace Android.Content.PM
{
	using System.Xml.Linq;

	[Flags]
	public enum PackageInfoFlags
	{
		None = 0
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
		public long LongVersionCode { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name) { }
		}

		/// <summary>The installed app, as its AndroidManifest.xml (beside the app) declares it.</summary>
		internal static PackageInfo Installed
		{
			get
			{
				var path = Phone.ManifestPath;
				if (!File.Exists(path))
					throw new NameNotFoundException("no AndroidManifest.xml at " + path);
				XNamespace android = "http://schemas.android.com/apk/res/android";
				var m = XDocument.Load(path).Root;
				return new PackageInfo
				{
					PackageName = (string)m.Attribute("package"),
					VersionName = (string)m.Attribute(android + "versionName"),
					LongVersionCode = long.TryParse((string)m.Attribute(android + "versionCode"), out var c) ? c : 0
				};
			}
		}

		/// <summary>
		/// The flags argument is ignored and the manifest is read again on every call, whereas
		/// Android uses the flags to choose which extra details to fill in.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var p = Installed;
			if (p.PackageName != packageName)
				throw new NameNotFoundException(packageName);
			return p;
		}
	}
}

namespace Android.Content
{
	using Android.Content.Res;

	public class Intent : Java.Lang.Object
	{
		public Intent() { }
		public Intent(string action) { Action = action; }
		public string Action { get; set; }

		/// <summary>The notification this intent opens (set when a notification is tapped in the tray).</summary>
		internal object Notification { get; set; }
	}

	/// <summary>Context: the app's assets, resources and system services.</summary>
	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";

		protected Context() { }
		protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual AssetManager Assets => AssetManager.Instance;
		public virtual Resources Resources => Resources.Instance;
		public virtual Context ApplicationContext => (Context)Android.App.Application.Context ?? this;

		public virtual string PackageName => Android.Content.PM.PackageManager.Installed.PackageName;
		public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;

		/// <summary>
		/// Only "notification" gives a service here; any other name, even one Android knows such as
		/// a location service, gives null, where Android returns that service.
		/// </summary>
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			if (name == NotificationService)
				return Android.App.NotificationManager.Instance;
			return null;
		}
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper() { }
		protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

namespace Android.Content.Res
{
	/// <summary>The app's bundled assets: the Assets folder copied beside the app.</summary>
	public sealed class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();

		/// <summary>Opens an asset; a missing asset throws, as Android's FileNotFoundException does.</summary>
		public Stream Open(string fileName)
		{
			var path = Path.Combine(Phone.AssetsFolder, fileName);
			if (!File.Exists(path))
				throw new FileNotFoundException(fileName, path);
			return File.OpenRead(path);
		}
	}

	public sealed class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();
		public Configuration Configuration { get; } = new Configuration();
	}

	public sealed class Configuration : Java.Lang.Object
	{
		public Java.Util.Locale Locale => Phone.Locale;
	}
}
