// Stand-in for Xamarin.Forms.Platform.Android (Xamarin.Forms 5 for Android): Forms.Init, the
// FormsAppCompatActivity that loads the App, and the AppCompat NavigationPageRenderer. There is no
// Android view system here: Forms.Init makes Xamarin.Forms run without a renderer (platform
// services with RuntimePlatform "Android", system resources, Application.Properties kept in the
// phone's data folder), and LoadApplication hands the App to the phone (Android.Device.Phone),
// which shows its pages as text and drives them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Device;
using Android.OS;
using AndroidX.AppCompat.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		/// <summary>Sets Xamarin.Forms up to run on this phone.</summary>
		public static void Init(Context activity, Bundle bundle)
		{
			Phone.EnsureBooted();
			if (IsInitialized)
				return;

			// Xamarin.Forms.Xaml must be loaded before DependencyService first scans the assemblies
			// (it registers the resource loader that <StyleSheet Source=...> needs).
			typeof(Xamarin.Forms.Xaml.Extensions).Assembly.GetTypes();
			Phone.LoadReferencedAssemblies(activity.GetType().Assembly);

			Device.SetIdiom(TargetIdiom.Phone);
			Device.Info = new PhoneDeviceInfo();
			Device.PlatformServices = new PhonePlatformServices();
			Device.SetFlowDirection(FlowDirection.LeftToRight);
			DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
			DependencyService.Register<IDeserializer, PhonePropertyStore>();
			IsInitialized = true;
		}
	}

	/// <summary>The activity that hosts a Xamarin.Forms application.</summary>
	public class FormsAppCompatActivity : AppCompatActivity
	{
		Application application;
		bool paused, startSent;

		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Phone.Inflate(this, TabLayoutResource, ToolbarResource);
		}

		/// <summary>Shows the application's MainPage on the phone and starts its lifecycle.</summary>
		protected void LoadApplication(Application application)
		{
			if (application == null)
				throw new ArgumentNullException(nameof(application));
			this.application = application;
			Application.SetCurrentApplication(application);
			Phone.LoadApplication(this, application);
			if (Phone.ActivityStarted)
				SendStart();
		}

		void SendStart()
		{
			if (startSent || application == null)
				return;
			startSent = true;
			application.SendStart();
		}

		/// <summary>The first start after the App is loaded starts the App.</summary>
		protected override void OnStart()
		{
			base.OnStart();
			SendStart();
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (paused)
			{
				paused = false;
				application?.SendResume();
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			paused = true;
			application?.SendSleep();
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
		}

		/// <summary>The pages get the back key first; what they leave goes to the activity.</summary>
		public override void OnBackPressed()
		{
			if (Phone.HandleBackPressed())
				return;
			base.OnBackPressed();
		}
	}

	sealed class PhonePlatformServices : IPlatformServices
	{
		public bool IsInvokeRequired => !Phone.OnMainThread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);

		public Ticker CreateTicker() => new PhoneTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			using (var md5 = MD5.Create())
				return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
		}

		/// <summary>Android's text sizes in dp.</summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Header: return 14;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				case NamedSize.Caption: return 12;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			using (var client = new System.Net.Http.HttpClient())
			{
				var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
					return null;
				var ms = new MemoryStream();
				await response.Content.CopyToAsync(ms).ConfigureAwait(false);
				ms.Position = 0;
				return ms;
			}
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneStorage(Phone.FilesFolder);

		public void OpenUriAction(Uri uri) => Phone.Message("opens " + uri);

		public void StartTimer(TimeSpan interval, Func<bool> callback) => Phone.StartTimer(interval, callback);

		public void QuitApplication() => Phone.Message("the app asked to quit");

		/// <summary>Nothing is drawn here, so native views take no room.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
			=> new SizeRequest(new Size(0, 0));
	}

	/// <summary>A 1080 x 2340 portrait screen at 2.75 pixels per dp.</summary>
	sealed class PhoneDeviceInfo : DeviceInfo
	{
		public PhoneDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }
		public override Size PixelScreenSize => new Size(1080, 2340);
		public override Size ScaledScreenSize => new Size(1080 / 2.75, 2340 / 2.75);
		public override double ScalingFactor => 2.75;
	}

	/// <summary>Drives animations at 60 frames a second on the main thread.</summary>
	sealed class PhoneTicker : Ticker
	{
		Timer timer;

		protected override void EnableTimer()
		{
			timer?.Dispose();
			timer = new Timer(_ => Phone.Post(() => SendSignals()), null, 16, 16);
		}

		protected override void DisableTimer()
		{
			timer?.Dispose();
			timer = null;
		}
	}

	sealed class PhoneSystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			var d = new ResourceDictionary();
			d[Device.Styles.TitleStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 24.0 } } };
			d[Device.Styles.SubtitleStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 16.0 } } };
			d[Device.Styles.BodyStyleKey] = new Style(typeof(Label));
			d[Device.Styles.CaptionStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 12.0 } } };
			d[Device.Styles.ListItemTextStyleKey] = new Style(typeof(Label));
			d[Device.Styles.ListItemDetailTextStyleKey] = new Style(typeof(Label));
			return d;
		}
	}

	/// <summary>Application.Properties, kept as Xamarin.Forms for Android keeps them: serialized with
	/// the DataContractSerializer to PropertyStore.forms in the app's files folder.</summary>
	sealed class PhonePropertyStore : IDeserializer
	{
		const string PropertyStoreFile = "PropertyStore.forms";
		static readonly object gate = new object();

		static string FilePath => Path.Combine(Phone.FilesFolder, PropertyStoreFile);

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			lock (gate)
			{
				if (!File.Exists(FilePath))
					return Task.FromResult<IDictionary<string, object>>(null);
				try
				{
					using (var stream = File.OpenRead(FilePath))
					{
						if (stream.Length == 0)
							return Task.FromResult<IDictionary<string, object>>(null);
						var dcs = new DataContractSerializer(typeof(Dictionary<string, object>));
						return Task.FromResult((IDictionary<string, object>)dcs.ReadObject(stream));
					}
				}
				catch (Exception e)
				{
					Phone.Message("could not read " + PropertyStoreFile + ": " + e.Message);
					return Task.FromResult<IDictionary<string, object>>(null);
				}
			}
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			lock (gate)
			{
				var tmp = FilePath + ".tmp";
				using (var stream = File.Create(tmp))
				{
					var dcs = new DataContractSerializer(typeof(Dictionary<string, object>));
					dcs.WriteObject(stream, new Dictionary<string, object>(properties));
				}
				File.Move(tmp, FilePath, true);
			}
			return Task.CompletedTask;
		}
	}

	/// <summary>The app's private storage (its files folder), for Xamarin.Forms' own caches.</summary>
	sealed class PhoneStorage : IIsolatedStorageFile
	{
		readonly string root;
		public PhoneStorage(string root) { this.root = root; }

		string P(string path) => Path.Combine(root, path);

		public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(P(path), mode, access));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(P(path), mode, access, share));
	}
}

namespace Xamarin.Forms
{
	/// <summary>[assembly: ExportRenderer(typeof(Element), typeof(Renderer))]: the renderer the phone
	/// uses for that element type.</summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	using global::Android.Views;

	/// <summary>The renderer of a NavigationPage: a view group to which the phone adds the page's
	/// Toolbar (and then the toolbar's title view), so OnViewAdded sees them as on Android.</summary>
	public class NavigationPageRenderer : ViewGroup
	{
		public NavigationPageRenderer(Context context) : base(context) { }

		public NavigationPage Element { get; internal set; }
	}
}
