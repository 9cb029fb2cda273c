// Stand-in for Android.App (Mono.Android): the application and activity classes and their
// attributes, services, notification channels, dialogs and Instrumentation (the OS's way to run
// an application's and an activity's OnCreate). The lifecycle calls come from the phone
// (Android.Device.Phone), which runs them on its main thread.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Device;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public bool Debuggable { get; set; }
		public bool UsesCleartextTraffic { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public LaunchMode LaunchMode { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
	}

	/// <summary>The app's process-wide object; the OS creates it first and runs its OnCreate.</summary>
	public class Application : ContextWrapper
	{
		static Context context;

		public Application() { context = this; }

		public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { context = this; }

		/// <summary>The application context (the running Application).</summary>
		public static Context Context => context;

		public virtual void OnCreate() { }
	}

	public class ContextThemeWrapper : ContextWrapper
	{
	}

	/// <summary>An activity. The phone calls its lifecycle methods on the main thread.</summary>
	public class Activity : ContextThemeWrapper
	{
		public Activity() { }

		public Android.Views.Window Window { get; } = new Android.Views.Window();

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnNewIntent(Intent intent) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

		/// <summary>The back key nobody handled: the task goes to the background (Android 12 and up).</summary>
		public virtual void OnBackPressed() => MoveTaskToBack(true);

		public bool MoveTaskToBack(bool nonRoot)
		{
			Phone.ToBackground(this);
			return true;
		}

		/// <summary>Closes this activity and the ones below it: the app is gone from the screen.</summary>
		public void FinishAffinity() => Phone.Finish(this);

		internal void PerformCreate(Bundle b) => OnCreate(b);
		internal void PerformStart() => OnStart();
		internal void PerformRestart() => OnRestart();
		internal void PerformResume() => OnResume();
		internal void PerformPause() => OnPause();
		internal void PerformStop() => OnStop();
		internal void PerformNewIntent(Intent i) => OnNewIntent(i);
	}

	public class Service : ContextWrapper
	{
	}

	public class Dialog : Java.Lang.Object
	{
		readonly string text;
		internal Dialog(string text) { this.text = text; }
		public void Show() => Phone.Message("system dialog: " + text);
	}

	public enum NotificationImportance
	{
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
		Max = 5
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();

		internal readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (Channels)
				Channels[channel.Id] = channel;
		}
	}

	/// <summary>
	/// The OS's hook into an application's and an activity's creation: the call runs on the
	/// phone's main thread, and the phone then waits until the app is quiet.
	/// </summary>
	public class Instrumentation : Java.Lang.Object
	{
		public void CallApplicationOnCreate(Application app) => Phone.CreateApplication(app);

		/// <summary>Runs the activity's OnCreate; the OS then starts and resumes it.</summary>
		public void CallActivityOnCreate(Activity activity, Bundle icicle) => Phone.CreateActivity(activity, icicle);
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int argb) { ToArgb = argb; }

		public int ToArgb { get; }

		/// <summary>Parses "#RRGGBB" or "#AARRGGBB".</summary>
		public static Color ParseColor(string colorString)
		{
			if (string.IsNullOrEmpty(colorString) || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
				throw new ArgumentException("Unknown color");
			var v = Convert.ToUInt32(colorString.Substring(1), 16);
			if (colorString.Length == 7)
				v |= 0xFF000000;
			return new Color(unchecked((int)v));
		}

		public override string ToString() => "#" + (ToArgb & 0xFFFFFF).ToString("x6");
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface(string name) { Name = name; }

		/// <summary>The typeface's name on this phone (the asset it was read from).</summary>
		internal string Name { get; }

		public static Typeface Default { get; } = new Typeface("sans-serif");

		/// <summary>Reads a font from the app's assets; a missing asset throws, as Android does.</summary>
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
		{
			try
			{
				using (mgr.Open(path)) { }
			}
			catch (System.IO.FileNotFoundException)
			{
				throw new Java.Lang.RuntimeException("Font asset not found " + path);
			}
			return new Typeface(path);
		}

		public override string ToString() => Name;
	}
}

namespace Java.Lang
{
	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message) { }
	}
}

namespace Android.Views
{
	using Android.Content;

	public enum TextAlignment
	{
		Inherit = 0,
		Gravity = 1,
		TextStart = 2,
		TextEnd = 3,
		Center = 4,
		ViewStart = 5,
		ViewEnd = 6
	}

	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }
		public Context Context { get; }
		public ViewGroup Parent { get; internal set; }
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

		public virtual void AddView(View child)
		{
			children.Add(child);
			child.Parent = this;
			OnViewAdded(child);
			ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
		}

		public virtual void OnViewAdded(View child) { }

		public class ChildViewAddedEventArgs : EventArgs
		{
			public ChildViewAddedEventArgs(View parent, View child) { Parent = parent; Child = child; }
			public View Parent { get; }
			public View Child { get; }
		}
	}

	public class Window : Java.Lang.Object
	{
		/// <summary>The text-mode screen has no status bar to colour.</summary>
		public void SetStatusBarColor(Android.Graphics.Color color) { }
	}
}
