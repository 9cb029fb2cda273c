// Stand-in for AndroidX (Xamarin.AndroidX.Core / AppCompat): ContextCompat.CheckSelfPermission,
// ActivityCompat.RequestPermissions (the phone grants what is asked and reports it back through
// the activity's OnRequestPermissionsResult), AppCompatActivity, the AppCompat Toolbar and its
// title text view.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Device;
using Android.Views;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission)
			=> Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied;
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		/// <summary>The phone asks the user, who grants; the answer comes back later on the main thread.</summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
			=> Phone.RequestPermissions(activity, permissions, requestCode);
	}
}

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Activity
	{
	}
}

namespace AndroidX.AppCompat.Widget
{
	/// <summary>The action bar of a navigation page; its title is a text view added as a child.</summary>
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { }
	}

	public class AppCompatTextView : View
	{
		public AppCompatTextView(Context context) : base(context) { }

		public string Text { get; set; }
		public Android.Graphics.Typeface Typeface { get; set; } = Android.Graphics.Typeface.Default;
		public TextAlignment TextAlignment { get; set; } = TextAlignment.Gravity;
	}
}
