// Stand-in for Shiny 1.x's Android part (Shiny.Core for Android): the application base class that
// builds the app's services from its startup when the OS creates the application, the permission
// result hook and the new-intent hook of the activity.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;

namespace Shiny
{
	public abstract class ShinyAndroidApplication<TStartup> : Application where TStartup : ShinyStartup, new()
	{
		protected ShinyAndroidApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		/// <summary>Runs the startup's ConfigureServices on a real service collection.</summary>
		public override void OnCreate()
		{
			base.OnCreate();
			ShinyHost.Init(new TStartup());
		}
	}

	public static class AndroidShinyHost
	{
		/// <summary>The activity passes the permission answers on; the device has granted them already.</summary>
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
	}

	public static class ShinyActivityExtensions
	{
		/// <summary>A notification opened from the tray reaches the activity as a new intent; Shiny hands
		/// it to the app's notification delegate as an entry.</summary>
		public static void ShinyOnNewIntent(this Activity activity, Intent intent)
		{
			if (intent?.Notification is Shiny.Notifications.Notification n)
				ShinyNotifications.Open(n);
		}
	}
}
