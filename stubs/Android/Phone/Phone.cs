// The phone stand-in (no Android device here): boots with a data folder, owns the main thread,
// runs the OS side of the lifecycle (application, activity, permissions, back key, background),
// shows the App's pages (Appearing/Disappearing, the modal stack, dialogs, navigation-page
// renderers) and reads commands. Screen.cs prints the screen, Commands.cs runs the commands.
//
// In-process use (tests): Phone.Boot(dataFolder); create the application and the activity through
// new Instrumentation() as the host does; then Phone.Do("tap 3") returns the screen after the
// command, once the app is quiet; Phone.Screen() returns the screen now.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XApplication = Xamarin.Forms.Application;
using AActivity = Android.App.Activity;
using AApplication = Android.App.Application;

namespace Android.Device
{
	enum ActivityState { None, Created, Started, Resumed, Paused, Stopped, Finished }

	public static partial class Phone
	{
		static readonly object bootGate = new object();
		static MainLooper looper;
		static HttpWatch http;
		static readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
		static readonly HashSet<Timer> timers = new HashSet<Timer>();
		static TextWriter originalOut;

		static AActivity activity;
		static ActivityState state;
		static XApplication app;
		static ModalWindow modal;
		static List<Page> shown = new List<Page>();
		static bool syncing;
		static readonly List<OpenDialog> dialogs = new List<OpenDialog>();
		static readonly Dictionary<string, string> layouts = new Dictionary<string, string>();

		/// <summary>Time without any work on the main thread (and no request in flight) that counts as quiet.</summary>
		public static TimeSpan QuietTime { get; set; } = TimeSpan.FromMilliseconds(250);

		/// <summary>How long an idle main thread is waited on while async handlers of the app are
		/// still running (awaiting a delay, say); past it, they count as waiting for the user.</summary>
		public static TimeSpan PendingPatience { get; set; } = TimeSpan.FromSeconds(2);

		/// <summary>How long a command waits at most for the app to become quiet.</summary>
		public static TimeSpan CommandTimeout { get; set; } = TimeSpan.FromSeconds(15);

		/// <summary>The phone's data folder: the app's files, its Properties, the Firebase token, the granted permissions.</summary>
		public static string DataFolder { get; private set; }

		/// <summary>The app's files folder (Environment.SpecialFolder.MyDocuments / Personal on Android).</summary>
		public static string FilesFolder => Path.Combine(DataFolder, "files");

		/// <summary>The app's bundled assets (the Assets folder copied beside the app).</summary>
		public static string AssetsFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

		/// <summary>The installed app's manifest (copied beside the app).</summary>
		public static string ManifestPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");

		public static Java.Util.Locale Locale { get; private set; } = new Java.Util.Locale("it", "IT");

		public static string DefaultDataFolder =>
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".onebooking-phone");

		/// <summary>Set by the quit command.</summary>
		public static bool HasQuit { get; private set; }

		/// <summary>Switches the phone on with its data folder (created if needed) and its locale ("it_IT").</summary>
		public static void Boot(string dataFolder = null, string locale = null)
		{
			lock (bootGate)
			{
				if (looper != null && !HasQuit)
					throw new InvalidOperationException("The phone is already on (one phone per process).");
				if (looper != null)
				{
					// Switched on again after quit (tests start the app several times in one process).
					HasQuit = false;
					app = null;
					activity = null;
					state = ActivityState.None;
					modal = null;
					shown = new List<Page>();
					lock (dialogs)
						dialogs.Clear();
					looper.ForgetPending();
				}
				DataFolder = Path.GetFullPath(dataFolder ?? DefaultDataFolder);
				Directory.CreateDirectory(FilesFolder);
				Directory.CreateDirectory(Path.Combine(DataFolder, "shared_prefs"));
				if (!string.IsNullOrEmpty(locale))
				{
					var parts = locale.Replace('-', '_').Split('_');
					Locale = new Java.Util.Locale(parts[0], parts.Length > 1 ? parts[1] : "");
				}
				// The app runs in the phone's language and regional format.
				try
				{
					var culture = new System.Globalization.CultureInfo(Locale.Language + (Locale.Country.Length > 0 ? "-" + Locale.Country : ""));
					System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
					System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
				}
				catch (System.Globalization.CultureNotFoundException) { }
				// On Android, MyDocuments and Personal are the app's files folder.
				Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", FilesFolder);

				originalOut = originalOut ?? Console.Out;
				Console.SetOut(new LogWriter(Path.Combine(DataFolder, "logcat.txt")));
				looper = looper ?? new MainLooper(Crash, Sync);
				http = http ?? new HttpWatch(() => looper.Touch());
			}
		}

		/// <summary>Loads the assemblies the app refers to, as Android has them all loaded at start.</summary>
		internal static void LoadReferencedAssemblies(Assembly root)
		{
			var seen = new HashSet<string>();
			var todo = new Stack<Assembly>();
			todo.Push(root);
			while (todo.Count > 0)
			{
				var a = todo.Pop();
				foreach (var r in a.GetReferencedAssemblies())
				{
					if (!seen.Add(r.Name) || r.Name.StartsWith("System") || r.Name == "netstandard" || r.Name == "mscorlib")
						continue;
					try { todo.Push(Assembly.Load(r)); }
					catch { }
				}
			}
		}

		public static void EnsureBooted()
		{
			lock (bootGate)
				if (looper == null)
					Boot();
		}

		/// <summary>The standard output as it was before the phone took the app's console for its log.</summary>
		public static TextWriter ConsoleOut
		{
			get { EnsureBooted(); return originalOut; }
		}

		internal static bool OnMainThread => looper != null && looper.OnThread;

		/// <summary>Queues work on the main thread.</summary>
		public static void Post(Action action)
		{
			EnsureBooted();
			looper.Post(_ => action(), null);
		}

		/// <summary>Runs a function on the main thread and returns its result (to look at the app from a test).</summary>
		public static T RunOnMainThread<T>(Func<T> f)
		{
			EnsureBooted();
			T result = default;
			looper.Send(_ => result = f(), null);
			return result;
		}

		public static void RunOnMainThread(Action a) => RunOnMainThread(() => { a(); return 0; });

		/// <summary>Waits until the app is quiet: no work on the main thread for QuietTime, no HTTP
		/// request in flight, and no async handler of the app still running (unless a dialog waits for
		/// the user, or the main thread has been idle for PendingPatience). False when the timeout
		/// passed first.</summary>
		public static bool WaitQuiet(TimeSpan? timeout = null)
		{
			EnsureBooted();
			if (looper.OnThread)
				throw new InvalidOperationException("WaitQuiet cannot run on the main thread");
			var deadline = DateTime.UtcNow + (timeout ?? CommandTimeout);
			while (DateTime.UtcNow < deadline)
			{
				var idle = looper.IdleFor;
				if (idle >= QuietTime && http.InFlight == 0
					&& (looper.PendingOperations <= 0 || TopDialog != null || idle >= PendingPatience))
					return true;
				Thread.Sleep(10);
			}
			return false;
		}

		internal static void Message(string text) => messages.Enqueue(text);

		static void Crash(Exception e)
		{
			var lines = e.ToString().Split('\n').Take(12).Select(l => l.TrimEnd());
			Message("the app threw an exception on the main thread:\n    " + string.Join("\n    ", lines));
		}

		internal static void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer t = null;
			t = new Timer(_ => Post(() =>
			{
				bool again = false;
				try { again = callback(); }
				finally
				{
					if (again)
						t.Change(interval, Timeout.InfiniteTimeSpan);
					else
						lock (timers) { timers.Remove(t); t.Dispose(); }
				}
			}), null, Timeout.Infinite, Timeout.Infinite);
			lock (timers)
				timers.Add(t);
			t.Change(interval, Timeout.InfiniteTimeSpan);
		}

		// ---- the OS: application and activity -------------------------------------------------

		internal static void CreateApplication(AApplication application)
		{
			EnsureBooted();
			RunOnMainThread(() => application.OnCreate());
			WaitQuiet();
		}

		internal static void CreateActivity(AActivity act, Bundle bundle)
		{
			EnsureBooted();
			activity = act;
			RunOnMainThread(() =>
			{
				state = ActivityState.Created;
				act.PerformCreate(bundle);
			});
			// When OnCreate returns, the OS starts and resumes the activity.
			Post(() => { act.PerformStart(); state = ActivityState.Started; });
			Post(() => { act.PerformResume(); state = ActivityState.Resumed; });
			WaitQuiet();
		}

		/// <summary>Base.OnCreate inflates the tab bar and toolbar layouts given by their resource ids.</summary>
		internal static void Inflate(AActivity act, int tabLayout, int toolbarLayout)
		{
			layouts.Clear();
			var asm = act.GetType().Assembly;
			var designer = asm.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
			var resource = designer != null ? asm.GetType(designer.FullName) : null;
			var layoutType = resource?.GetNestedType("Layout");
			var names = layoutType?.GetFields(BindingFlags.Public | BindingFlags.Static)
				.Where(f => f.IsLiteral && f.FieldType == typeof(int))
				.ToDictionary(f => (int)f.GetRawConstantValue(), f => f.Name) ?? new Dictionary<int, string>();
			foreach (var (what, id) in new[] { ("tab bar", tabLayout), ("toolbar", toolbarLayout) })
			{
				if (id == 0)
					continue;
				if (!names.TryGetValue(id, out var name))
					throw new Exception($"Resources$NotFoundException: Resource ID #0x{id:x} ({what} layout)");
				layouts[what] = name;
			}
		}

		internal static void LoadApplication(AActivity act, XApplication application)
		{
			if (app != null && app != application)
				throw new InvalidOperationException("Only one App per process on this phone.");
			app = application;
			modal = new ModalWindow();
			application.NavigationProxy.Inner = modal;
			application.PropertyChanging += (s, e) =>
			{
				// A new MainPage replaces the whole window: the modal pages above the old one go.
				if (e.PropertyName == nameof(XApplication.MainPage))
					modal.Clear();
			};
			SubscribeDialogs();
			FindRenderers();
			Sync();
		}

		/// <summary>True once the OS has started the activity (OnStart ran).</summary>
		internal static bool ActivityStarted => state == ActivityState.Started || state == ActivityState.Resumed;

		/// <summary>Pauses the activity: the pages on screen get Disappearing.</summary>
		static void Pause(AActivity act)
		{
			act.PerformPause();
			state = ActivityState.Paused;
			Sync();
		}

		internal static void ToBackground(AActivity act)
		{
			if (state == ActivityState.Resumed)
				Pause(act);
			if (state == ActivityState.Paused)
			{
				act.PerformStop();
				state = ActivityState.Stopped;
			}
		}

		static void ToForeground(Android.Content.Intent intent = null)
		{
			// A new intent for the running singleTop activity: paused, given the intent, resumed.
			if (intent != null && state == ActivityState.Resumed)
				Pause(activity);
			if (state == ActivityState.Stopped)
			{
				activity.PerformRestart();
				activity.PerformStart();
				state = ActivityState.Started;
			}
			if (intent != null)
				activity.PerformNewIntent(intent);
			if (state == ActivityState.Started || state == ActivityState.Paused)
			{
				activity.PerformResume();
				state = ActivityState.Resumed;
			}
		}

		internal static void Finish(AActivity act)
		{
			ToBackground(act);
			state = ActivityState.Finished;
			Message("the app closed itself");
		}

		// ---- permissions and Firebase ------------------------------------------------------------

		static string PermissionsFile => Path.Combine(DataFolder, "shared_prefs", "permissions");

		internal static bool IsGranted(string permission)
		{
			EnsureBooted();
			return File.Exists(PermissionsFile) && File.ReadAllLines(PermissionsFile).Contains(permission);
		}

		/// <summary>The permission dialog: the user allows everything asked; the answer reaches the activity next.</summary>
		internal static void RequestPermissions(AActivity act, string[] permissions, int requestCode)
		{
			var granted = File.Exists(PermissionsFile) ? File.ReadAllLines(PermissionsFile).ToList() : new List<string>();
			granted.AddRange(permissions.Where(p => !granted.Contains(p)));
			File.WriteAllLines(PermissionsFile, granted);
			Message("permission asked and allowed: " + string.Join(", ", permissions.Select(p => p.Substring(p.LastIndexOf('.') + 1))));
			var results = permissions.Select(_ => Permission.Granted).ToArray();
			Post(() => act.OnRequestPermissionsResult(requestCode, permissions, results));
		}

		/// <summary>This phone's Firebase token: made once, kept in the data folder.</summary>
		internal static string FirebaseToken
		{
			get
			{
				EnsureBooted();
				var file = Path.Combine(DataFolder, "shared_prefs", "firebase-token");
				lock (bootGate)
				{
					if (File.Exists(file))
						return File.ReadAllText(file).Trim();
					var id = Base64Url(RandomNumberGenerator.GetBytes(8)).Substring(0, 11);
					var token = id + ":APA91b" + Base64Url(RandomNumberGenerator.GetBytes(105));
					File.WriteAllText(file, token);
					return token;
				}
			}
		}

		static string Base64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

		// ---- pages on screen ---------------------------------------------------------------------

		/// <summary>The pages on screen, outermost first: the top modal page (or MainPage) and the
		/// current page of each container in it; none while the activity is paused or stopped (as
		/// Xamarin.Forms' activity does, they get Disappearing on pause and Appearing on resume).</summary>
		static List<Page> VisibleChain()
		{
			var list = new List<Page>();
			if (state == ActivityState.Paused || state == ActivityState.Stopped)
				return list;
			Page p = modal?.Top ?? app?.MainPage;
			while (p != null && !list.Contains(p))
			{
				list.Add(p);
				if (p is MasterDetailPage md)
					p = md.IsPresented ? md.Master : md.Detail;
				else if (p is IPageContainer<Page> c)
					p = c.CurrentPage;
				else
					p = null;
			}
			return list;
		}

		/// <summary>After each piece of work on the main thread: pages that left the screen get
		/// Disappearing, pages that came get Appearing (Xamarin.Forms leaves this to the platform).</summary>
		static void Sync()
		{
			if (app == null || syncing)
				return;
			syncing = true;
			try
			{
				for (int round = 0; round < 10; round++)
				{
					var chain = VisibleChain();
					if (chain.SequenceEqual(shown))
						break;
					var old = shown;
					shown = chain;
					for (int i = old.Count - 1; i >= 0; i--)
						if (!chain.Contains(old[i]))
							old[i].SendDisappearing();
					foreach (var p in chain)
						if (!p.IsPlatformEnabled)
							p.IsPlatformEnabled = true;
					AttachRenderers(chain);
					foreach (var p in chain)
						if (!old.Contains(p))
							p.SendAppearing();
				}
			}
			finally
			{
				syncing = false;
			}
		}

		// ---- navigation-page renderers -----------------------------------------------------------

		static Dictionary<Type, Type> exported;
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<NavigationPage, NavRenderer> renderers =
			new System.Runtime.CompilerServices.ConditionalWeakTable<NavigationPage, NavRenderer>();

		sealed class NavRenderer
		{
			public Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer Renderer;
			public AndroidX.AppCompat.Widget.Toolbar Toolbar;
			public AndroidX.AppCompat.Widget.AppCompatTextView Title;
		}

		/// <summary>[assembly: ExportRenderer(typeof(Element), typeof(Renderer))] of the loaded assemblies.</summary>
		static void FindRenderers()
		{
			exported = new Dictionary<Type, Type>();
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
			{
				IList<CustomAttributeData> attrs;
				try { attrs = asm.GetCustomAttributesData(); }
				catch { continue; }
				foreach (var a in attrs.Where(a => a.AttributeType == typeof(ExportRendererAttribute)))
					if (a.ConstructorArguments.Count >= 2 && a.ConstructorArguments[0].Value is Type handler && a.ConstructorArguments[1].Value is Type target)
						exported[handler] = target;
			}
		}

		static Type RendererType(Type elementType)
		{
			for (var t = elementType; t != null; t = t.BaseType)
				if (exported != null && exported.TryGetValue(t, out var r))
					return r;
			return typeof(Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer);
		}

		/// <summary>Each navigation page on screen gets its renderer (the exported one for its type),
		/// which gets the Toolbar, to which the title view is then added.</summary>
		static void AttachRenderers(List<Page> chain)
		{
			foreach (var nav in chain.OfType<NavigationPage>())
			{
				if (renderers.TryGetValue(nav, out _))
					continue;
				var r = new NavRenderer();
				renderers.Add(nav, r);
				var type = RendererType(nav.GetType());
				r.Renderer = (Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer)Activator.CreateInstance(type, (Android.Content.Context)activity);
				r.Renderer.Element = nav;
				r.Toolbar = new AndroidX.AppCompat.Widget.Toolbar(activity);
				r.Renderer.AddView(r.Toolbar);
				r.Title = new AndroidX.AppCompat.Widget.AppCompatTextView(activity) { Text = nav.CurrentPage?.Title };
				r.Toolbar.AddView(r.Title);
			}
		}

		// ---- the back key ------------------------------------------------------------------------

		/// <summary>The back key reaches the pages first: the top page (modal or main) may handle it, a
		/// navigation page pops; unhandled on a modal page, the modal page closes.</summary>
		internal static bool HandleBackPressed()
		{
			var root = modal?.Top ?? app?.MainPage;
			if (root == null)
				return false;
			if (root.SendBackButtonPressed())
				return true;
			if (modal.Count > 0)
			{
				app.NavigationProxy.PopModalAsync();
				return true;
			}
			return false;
		}

		// ---- dialogs -----------------------------------------------------------------------------

		sealed class OpenDialog
		{
			public Page Page;
			public AlertArguments Alert;
			public ActionSheetArguments Sheet;
			public PromptArguments Prompt;
		}

		static readonly object subscriber = new object();
		static bool subscribed;

		static void SubscribeDialogs()
		{
			if (subscribed)
				return;
			subscribed = true;
			MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName,
				(p, a) => { lock (dialogs) dialogs.Add(new OpenDialog { Page = p, Alert = a }); });
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName,
				(p, a) => { lock (dialogs) dialogs.Add(new OpenDialog { Page = p, Sheet = a }); });
			MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName,
				(p, a) => { lock (dialogs) dialogs.Add(new OpenDialog { Page = p, Prompt = a }); });
		}

		static OpenDialog TopDialog
		{
			get { lock (dialogs) return dialogs.LastOrDefault(); }
		}

		static void CloseDialog(OpenDialog d)
		{
			lock (dialogs) dialogs.Remove(d);
		}

		/// <summary>The app's console output: kept in logcat.txt and shown with the next screen.</summary>
		sealed class LogWriter : TextWriter
		{
			readonly string file;
			readonly StringBuilder line = new StringBuilder();

			public LogWriter(string file) { this.file = file; }

			public override Encoding Encoding => Encoding.UTF8;

			public override void Write(char value)
			{
				lock (line)
				{
					if (value == '\n')
					{
						var text = line.ToString().TrimEnd('\r');
						line.Clear();
						// Stack traces stay in logcat.txt; the screen shows what the app said.
						var t = text.TrimStart();
						if (!t.StartsWith("at ") && !t.StartsWith("--- "))
							messages.Enqueue("log: " + text);
						try { File.AppendAllText(file, DateTime.Now.ToString("HH:mm:ss.fff ") + text + "\n"); } catch { }
					}
					else
						line.Append(value);
				}
			}
		}
	}

	/// <summary>The modal stack of the window (Application.NavigationProxy.Inner): modal pages cover
	/// the MainPage; pushing and popping across the whole app goes through here.</summary>
	sealed class ModalWindow : INavigation
	{
		readonly List<Page> pages = new List<Page>();

		public Page Top => pages.LastOrDefault();
		public int Count => pages.Count;

		public void Clear() => pages.Clear();

		public IReadOnlyList<Page> ModalStack => pages.ToList();
		public IReadOnlyList<Page> NavigationStack => new List<Page>();

		public Task PushModalAsync(Page page) => PushModalAsync(page, true);

		public Task PushModalAsync(Page page, bool animated)
		{
			pages.Add(page);
			// The modal page navigates through the app's window like the MainPage does.
			if (page.NavigationProxy.Inner == null)
				page.NavigationProxy.Inner = XApplication.Current.NavigationProxy;
			return Task.CompletedTask;
		}

		public Task<Page> PopModalAsync() => PopModalAsync(true);

		public Task<Page> PopModalAsync(bool animated)
		{
			if (pages.Count == 0)
				throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
			var p = pages[pages.Count - 1];
			pages.RemoveAt(pages.Count - 1);
			return Task.FromResult(p);
		}

		static Exception NotGlobal() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

		public void InsertPageBefore(Page page, Page before) => throw NotGlobal();
		public Task<Page> PopAsync() => throw NotGlobal();
		public Task<Page> PopAsync(bool animated) => throw NotGlobal();
		public Task PopToRootAsync() => throw NotGlobal();
		public Task PopToRootAsync(bool animated) => throw NotGlobal();
		public Task PushAsync(Page page) => throw NotGlobal();
		public Task PushAsync(Page page, bool animated) => throw NotGlobal();
		public void RemovePage(Page page) => throw NotGlobal();
	}
}
