/*
 * Hosts the Xamarin.Forms app in a single portrait activity. OnCreate checks Google Play services,
 * creates the notification channel, starts Firebase and Forms, and registers platform services. It
 * then makes sure the database file is in place and asks for location and Bluetooth permissions.
 * Finally it waits for the Firebase token before loading the App. Permission results and new
 * intents are passed on to Shiny, and Play services are checked again on every resume.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Android.Graphics;
using AndroidX.Core.Content;
using Firebase;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;
using System.Linq;
using BriroVan.Interfaces;
using Firebase.Iid;
using Android.Gms.Extensions;
using Android.Gms.Common;
using Shiny;

namespace BriroVan.Droid
{
	[Activity(LaunchMode = LaunchMode.SingleTop, Label = "One Booking", Icon = "@mipmap/icon",
             Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class MainActivity : FormsAppCompatActivity
	{
        protected async override void OnCreate(Bundle savedInstanceState)
		{
            TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;
			base.OnCreate(savedInstanceState);

            // The returned flag is not used here, so the rest of OnCreate runs whatever the check
            // finds.
            CheckGooglePlayServices();
            CreateNotificationChannel();

            Firebase.FirebaseApp.InitializeApp (this);
            Forms.Init(this, savedInstanceState);

			// Registration has to come before Resolve. Calling GetLocalFilePath here copies the
			// bundled database before the App is created.
			DependencyService.Register<IAppSetup, AppSetup>();
			var setup = DependencyService.Resolve<IAppSetup>();
            setup.GetLocalFilePath();

			DependencyService.Register<IAppVersion, Version_Android>();

            DependencyService.Register<ILocalized, Localization>();

            string[] permissions = {Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation,
                                              Manifest.Permission.Bluetooth, Manifest.Permission.BluetoothAdmin};
            // All four permissions are requested together if any one of them is denied. The answer
            // comes back with code 1000 through OnRequestPermissionsResult.
            if (permissions.Any(p => ContextCompat.CheckSelfPermission(this, p) == Permission.Denied))
                ActivityCompat.RequestPermissions(this, permissions, 1000);

            Syncfusion.XForms.Android.PopupLayout.SfPopupLayoutRenderer.Init();

			var app = new App();

			try
			{
				// The await hands control back to Android before LoadApplication runs. The token
				// is stored on the App so it is already set when the app loads. If the lookup
				// fails, NotifyToken stays unset and the app still loads.
				var instanceIDResult = await FirebaseInstanceId.Instance.GetInstanceId().AsAsync<IInstanceIdResult>();
					app.NotifyToken = instanceIDResult.Token;
			}
			catch { }

			LoadApplication(app);
          
			this.Window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#e11b2a"));
		}
        protected override void OnResume()
        {
            // base.OnResume runs even when Play Services cannot be made available and
            // FinishAffinity has closed the task, since Android requires it.
            CheckGooglePlayServices();

            base.OnResume();
        }
        public override void OnRequestPermissionsResult
            (int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Shiny receives the permission results before the base handler does.
            Shiny.AndroidShinyHost.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Returns true when Play services are available, or when the user can fix the problem
        /// through the dialog shown. Otherwise it closes every activity of this task and returns
        /// false.
        /// </summary>
        private bool CheckGooglePlayServices()
        {
            var googleAPI = GoogleApiAvailability.Instance;
            int result = googleAPI.IsGooglePlayServicesAvailable(this);
            if (result != ConnectionResult.Success)
            {
                if (googleAPI.IsUserResolvableError(result))
                {
                    googleAPI.GetErrorDialog(this, result, 1).Show();
                    googleAPI.MakeGooglePlayServicesAvailable(this);
                }
                else
                {
                    FinishAffinity();
                    return false;
                }
            }

            return true;
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }
            
            // The channel id comes from the Shiny startup class, which ties Shiny's notifications
            // to this channel. Creating it again with the same id on later launches does not add a
            // second channel.
            var channel = new NotificationChannel(BriroVanShinyStartup.CHANNEL_ID, "DORLERIA One Booking Notifications", NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        protected override void OnNewIntent(Intent intent)
        {
            // With SingleTop, an intent for this activity arrives here while it is on top, instead
            // of creating a new instance, so Shiny is given the intent as well.
            this.ShinyOnNewIntent(intent);
            base.OnNewIntent(intent);
        }
    }
}
