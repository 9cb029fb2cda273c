// Stand-in for Firebase (Xamarin.Firebase.Common, .Iid, .Messaging) and Google Play services
// (Xamarin.GooglePlayServices.Basement/Tasks): FirebaseApp, this phone's instance-id token (made
// once and kept in the phone's data folder), the messaging service base class and RemoteMessage
// (a data message typed on the phone's console is delivered to the service declared for
// "com.google.firebase.MESSAGING_EVENT"), GoogleApiAvailability (Play services are available on
// this phone) and the Task → System.Threading.Tasks bridge AsAsync.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Device;

namespace Firebase
{
	public sealed class FirebaseApp : Java.Lang.Object
	{
		static FirebaseApp instance;

		public static FirebaseApp InitializeApp(Context context) => instance ?? (instance = new FirebaseApp());
	}
}

namespace Firebase.Iid
{
	public interface IInstanceIdResult : Android.Runtime.IJavaObject
	{
		string Id { get; }
		string Token { get; }
	}

	sealed class InstanceIdResult : Java.Lang.Object, IInstanceIdResult
	{
		public InstanceIdResult(string id, string token) { Id = id; Token = token; }
		public string Id { get; }
		public string Token { get; }
	}

	public sealed class FirebaseInstanceId : Java.Lang.Object
	{
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

		/// <summary>This phone's token; it arrives asynchronously, as from Google's servers.</summary>
		public Android.Gms.Tasks.Task GetInstanceId()
		{
			var t = new Android.Gms.Tasks.Task();
			var token = Phone.FirebaseToken;
			System.Threading.Tasks.Task.Run(() => t.Complete(new InstanceIdResult(token.Split(':')[0], token)));
			return t;
		}
	}
}

namespace Firebase.Messaging
{
	public class RemoteMessage : Java.Lang.Object
	{
		public RemoteMessage(IDictionary<string, string> data)
		{
			Data = new Dictionary<string, string>(data);
		}

		public IDictionary<string, string> Data { get; }
	}

	/// <summary>Base of the app's push receiver: OnMessageReceived runs on a background thread.</summary>
	public class FirebaseMessagingService : Service
	{
		public virtual void OnNewToken(string token) { }
		public virtual void OnMessageReceived(RemoteMessage message) { }
	}
}

namespace Android.Gms.Tasks
{
	/// <summary>A Play services task: completes once with a result or an exception.</summary>
	public class Task : Java.Lang.Object
	{
		readonly System.Threading.Tasks.TaskCompletionSource<object> tcs =
			new System.Threading.Tasks.TaskCompletionSource<object>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);

		internal void Complete(object result) => tcs.TrySetResult(result);
		internal System.Threading.Tasks.Task<object> Inner => tcs.Task;
	}
}

namespace Android.Gms.Extensions
{
	public static class TasksExtensions
	{
		public static async System.Threading.Tasks.Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : class
		{
			var r = await task.Inner.ConfigureAwait(false);
			return (TResult)r;
		}
	}
}

namespace Android.Gms.Common
{
	public static class ConnectionResult
	{
		public const int Success = 0;
	}

	public sealed class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		/// <summary>Play services are installed and up to date on this phone.</summary>
		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

		public bool IsUserResolvableError(int errorCode) => errorCode != ConnectionResult.Success;

		public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode)
			=> new Dialog("Google Play services error " + errorCode);

		public Android.Gms.Tasks.Task MakeGooglePlayServicesAvailable(Activity activity)
		{
			var t = new Android.Gms.Tasks.Task();
			t.Complete(null);
			return t;
		}
	}
}
