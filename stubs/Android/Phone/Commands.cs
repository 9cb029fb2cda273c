// Part of the phone stand-in: what the user does with the phone, one command a line:
//   tap N | type N text | pick N value | answer Button | answer =text | back | refresh N
//   push key=value ... | beacon NAME RSSI | beacon -NAME | network on|off | sleep | resume
//   tray | open N | wait MS | screen | help | quit
// Do(command) runs one and returns the screen once the app is quiet; Run(in, out) reads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Shiny.BluetoothLE.Central;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Device
{
	public static partial class Phone
	{
		public const string Help =
			"commands: tap N [times] | type N text | pick N value | answer Button | answer =text | back | refresh N\n" +
			"          push key=value ... | beacon NAME RSSI | beacon -NAME | network on|off | sleep | resume\n" +
			"          tray | open N | wait MS | screen | help | quit\n";

		/// <summary>Runs one command, waits until the app is quiet and returns what the phone said and the screen.</summary>
		public static string Do(string command)
		{
			EnsureBooted();
			if (looper.OnThread)
				throw new InvalidOperationException("Do cannot run on the main thread");
			command = (command ?? "").Trim();
			var verb = command.Split(' ')[0].ToLowerInvariant();
			var rest = command.Length > verb.Length ? command.Substring(verb.Length).Trim() : "";
			string extra = "";
			try
			{
				switch (verb)
				{
					case "":
					case "screen":
					case "look":
						break;
					case "help":
					case "?":
						extra = Help;
						break;
					case "wait":
						if (!int.TryParse(rest, out var ms) || ms < 0)
							Message("wait MS: a number of milliseconds");
						else
							Thread.Sleep(ms);
						break;
					case "push":
						Push(ParsePairs(rest));
						break;
					case "quit":
						Shutdown();
						return TakeMessages() + "(phone off)\n";
					case "tray":
						extra = RunOnMainThread(TrayText);
						break;
					case "beacon":
						Beacon(rest);
						break;
					case "network":
						if (rest == "on" || rest == "off")
						{
							Xamarin.Essentials.Connectivity.SetNetworkAccess(rest == "on" ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None);
							Message("network " + rest);
						}
						else
							Message("network on|off");
						break;
					default:
						RunOnMainThread(() => Execute(verb, rest));
						break;
				}
			}
			catch (CommandError e)
			{
				Message(e.Message);
			}
			catch (Exception e)
			{
				Crash(e);
			}
			if (!WaitQuiet())
				Message("the app is still busy after " + CommandTimeout.TotalSeconds + " s");
			return Screen() + extra;
		}

		/// <summary>Reads commands until quit or the end of input, printing the screen after each.</summary>
		public static void Run(TextReader input, TextWriter output)
		{
			EnsureBooted();
			// Ctrl+C: the user leaves the app as with quit (its Properties are saved).
			Console.CancelKeyPress += (s, e) => Shutdown();
			WaitQuiet();
			output.Write(Screen());
			output.Flush();
			var echo = Console.IsInputRedirected;
			string line;
			while (!HasQuit)
			{
				if (!echo)
				{
					output.Write("> ");
					output.Flush();
				}
				if ((line = input.ReadLine()) == null)
					break;
				if (echo)
					output.WriteLine("> " + line);
				output.Write(Do(line));
				output.Flush();
			}
			if (!HasQuit)
				Shutdown();
		}

		/// <summary>The user leaves: the app goes to the background (its Properties are saved), then the phone is off.</summary>
		public static void Shutdown()
		{
			if (HasQuit)
				return;
			if (activity != null)
				RunOnMainThread(() => ToBackground(activity));
			WaitQuiet();
			HasQuit = true;
		}

		static Target T(string n)
		{
			if (!int.TryParse(n, out var i) || i < 1 || i > targets.Count)
				throw new CommandError("no element [" + n + "] on the screen");
			return targets[i - 1];
		}

		sealed class CommandError : Exception
		{
			public CommandError(string m) : base(m) { }
		}

		/// <summary>Commands that act on the screen, run on the main thread.</summary>
		static void Execute(string verb, string rest, Target again = null)
		{
			try
			{
				if (again != null)
					Tap(again);
				else
					ExecuteCore(verb, rest);
			}
			catch (CommandError e)
			{
				Message(e.Message);
			}
		}

		static void ExecuteCore(string verb, string rest)
		{
			var first = rest.Split(' ')[0];
			var arg = rest.Length > first.Length ? rest.Substring(first.Length + 1) : "";
			var dialog = TopDialog;
			switch (verb)
			{
				case "answer":
					Answer(dialog, rest);
					return;
				case "back":
					Back(dialog);
					return;
				case "sleep":
					if (activity != null)
						ToBackground(activity);
					return;
				case "resume":
					if (state == ActivityState.Stopped || state == ActivityState.Paused)
						ToForeground();
					return;
				case "open":
					OpenNotification(first);
					return;
			}
			if (state != ActivityState.Resumed)
				throw new CommandError("the app is not on screen");
			if (dialog != null && (verb == "tap" || verb == "type" || verb == "pick" || verb == "refresh"))
				throw new CommandError("a dialog is open: answer it first");
			switch (verb)
			{
				case "tap":
					// "tap N K": K quick taps in a row (each handled before the next).
					var target = T(first);
					var times = int.TryParse(arg.Trim(), out var k) && k > 1 ? k : 1;
					Tap(target);
					for (int i = 1; i < times; i++)
						Post(() => Execute("tap-again", null, target));
					break;
				case "type":
					Type(T(first), arg);
					break;
				case "pick":
					Pick(T(first), arg);
					break;
				case "refresh":
					var t = T(first);
					if (!(t.Element is ListView lv) || !lv.IsPullToRefreshEnabled)
						throw new CommandError("[" + first + "] is not a list that refreshes");
					lv.BeginRefresh();
					break;
				default:
					throw new CommandError("unknown command '" + verb + "' (help lists them)");
			}
		}

		static bool Enabled(Element e)
		{
			for (var p = e; p != null; p = p.Parent)
				if (p is VisualElement v && !v.IsEnabled)
					return false;
			return true;
		}

		static void Focus(VisualElement v, bool focused)
		{
			((IElementController)v).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
		}

		static void Tap(Target t)
		{
			switch (t.Kind)
			{
				case "tab":
					t.Tabs.CurrentPage = t.Tab;
					return;
				case "toolbar item":
					if (!t.ToolbarItem.IsEnabled)
						throw new CommandError("that toolbar item is disabled");
					((IMenuItemController)t.ToolbarItem).Activate();
					return;
				case "row":
					if (!Enabled(t.List) || !t.Cell.IsEnabled)
						throw new CommandError("that row is disabled");
					if (t.Group >= 0)
						t.List.NotifyRowTapped(t.Group, t.Index, t.Cell);
					else
						t.List.NotifyRowTapped(t.Index, t.Cell);
					return;
			}
			var e = t.Element;
			if (!Enabled(e))
				throw new CommandError("that " + t.Kind + " is disabled");
			switch (e)
			{
				case Button b:
					((IButtonController)b).SendPressed();
					((IButtonController)b).SendReleased();
					((IButtonController)b).SendClicked();
					return;
				case ImageButton ib:
					ib.SendPressed();
					ib.SendReleased();
					ib.SendClicked();
					return;
				case Switch sw:
					sw.IsToggled = !sw.IsToggled;
					return;
				case SwitchCell sc:
					sc.On = !sc.On;
					return;
				case CheckBox cb:
					cb.IsChecked = !cb.IsChecked;
					return;
				case Picker _:
				case DatePicker _:
				case TimePicker _:
					// The picker's dialog opens and is dismissed.
					Focus((VisualElement)e, true);
					Focus((VisualElement)e, false);
					Message("the picker opened and closed: 'pick N value' chooses");
					return;
				case Entry _:
				case Editor _:
				case SearchBar _:
					Focus((VisualElement)e, true);
					Focus((VisualElement)e, false);
					Message("'type N text' fills it");
					return;
			}
			if (e is View v)
			{
				// Every TapGestureRecognizer on the view fires once, whatever its
				// NumberOfTapsRequired, whereas in Xamarin.Forms a recognizer that asks for two
				// taps does not fire on a single tap.
				var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
				if (taps.Count > 0)
				{
					foreach (var g in taps)
						g.SendTapped(v);
					return;
				}
			}
			throw new CommandError("[" + t.Kind + "] does nothing when tapped");
		}

		static void Type(Target t, string text)
		{
			var e = t.Element;
			if (!Enabled(e))
				throw new CommandError("that " + t.Kind + " is disabled");
			switch (e)
			{
				case Entry en:
					if (en.IsReadOnly)
						throw new CommandError("that entry is read-only");
					Focus(en, true);
					// The whole text is set in one step, so TextChanged is raised once rather than
					// once per keystroke, and Completed is always sent, whereas on a device an
					// Entry raises Completed only when the user presses the keyboard's return or
					// done key.
					en.Text = text;
					en.SendCompleted();
					Focus(en, false);
					return;
				case Editor ed:
					Focus(ed, true);
					ed.Text = text;
					Focus(ed, false);
					ed.SendCompleted();
					return;
				case SearchBar sb:
					Focus(sb, true);
					// The search is always submitted after the text is set, whereas on a device
					// OnSearchButtonPressed comes only from the keyboard's search key.
					sb.Text = text;
					((ISearchBarController)sb).OnSearchButtonPressed();
					Focus(sb, false);
					return;
				case EntryCell ec:
					ec.Text = text;
					// Completed is sent straight after the text is set, whereas on a device an
					// EntryCell raises it only when the keyboard's action key is pressed.
					ec.SendCompleted();
					return;
			}
			throw new CommandError("[" + t.Kind + "] takes no text");
		}

		static void Pick(Target t, string value)
		{
			var e = t.Element;
			if (!Enabled(e))
				throw new CommandError("that " + t.Kind + " is disabled");
			value = value.Trim();
			switch (e)
			{
				case Picker pk:
					var items = pk.Items.ToList();
					var index = items.FindIndex(i => string.Equals(i?.Trim(), value, StringComparison.OrdinalIgnoreCase));
					if (index < 0)
					{
						var near = items.Select((s, i) => (s, i)).Where(x => x.s != null && x.s.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
						if (near.Count == 1)
							index = near[0].i;
					}
					if (index < 0)
						throw new CommandError("no single choice " + Q(value) + " in the picker");
					Focus(pk, true);
					pk.SelectedIndex = index;
					Focus(pk, false);
					return;
				case DatePicker dp:
					if (!DateTime.TryParseExact(value, new[] { "dd/MM/yyyy", "d/M/yyyy", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
						throw new CommandError("a date is dd/MM/yyyy");
					Focus(dp, true);
					dp.Date = date;
					Focus(dp, false);
					return;
				case TimePicker tp:
					if (!TimeSpan.TryParseExact(value, new[] { @"hh\:mm", @"h\:mm" }, CultureInfo.InvariantCulture, out var time))
						throw new CommandError("a time is HH:mm");
					Focus(tp, true);
					tp.Time = time;
					Focus(tp, false);
					return;
			}
			throw new CommandError("[" + t.Kind + "] is not a picker");
		}

		static void Answer(OpenDialog d, string answer)
		{
			if (d == null)
				throw new CommandError("no dialog is open");
			if (d.Alert != null)
			{
				var a = d.Alert;
				if (a.Accept != null && string.Equals(answer, a.Accept, StringComparison.OrdinalIgnoreCase))
				{ CloseDialog(d); a.SetResult(true); }
				else if (a.Cancel != null && string.Equals(answer, a.Cancel, StringComparison.OrdinalIgnoreCase))
				{ CloseDialog(d); a.SetResult(false); }
				else
					throw new CommandError("the alert's buttons are: " + string.Join(" | ", new[] { a.Accept, a.Cancel }.Where(b => b != null)));
			}
			else if (d.Sheet != null)
			{
				var s = d.Sheet;
				var all = new[] { s.Destruction, s.Cancel }.Concat(s.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
				var hit = all.FirstOrDefault(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase));
				if (hit == null)
					throw new CommandError("the action sheet's choices are: " + string.Join(" | ", all));
				CloseDialog(d);
				s.SetResult(hit);
			}
			else if (d.Prompt != null)
			{
				var p = d.Prompt;
				if (answer.StartsWith("="))
				{ CloseDialog(d); p.SetResult(answer.Substring(1)); }
				else if (string.Equals(answer, p.Accept, StringComparison.OrdinalIgnoreCase))
				{ CloseDialog(d); p.SetResult(p.InitialValue ?? ""); }
				else if (string.Equals(answer, p.Cancel, StringComparison.OrdinalIgnoreCase))
				{ CloseDialog(d); p.SetResult(null); }
				else
					throw new CommandError("answer =text, " + p.Accept + " or " + p.Cancel);
			}
		}

		/// <summary>The back key: it closes an open dialog (as its cancel), otherwise it goes to the activity.</summary>
		static void Back(OpenDialog d)
		{
			if (d != null)
			{
				CloseDialog(d);
				if (d.Alert != null) d.Alert.SetResult(false);
				else if (d.Sheet != null) d.Sheet.SetResult(null);
				else d.Prompt?.SetResult(null);
				return;
			}
			if (state != ActivityState.Resumed)
				throw new CommandError("the app is not on screen");
			activity.OnBackPressed();
		}

		// ---- push, radio, tray -------------------------------------------------------------------

		static Dictionary<string, string> ParsePairs(string text)
		{
			var d = new Dictionary<string, string>();
			int i = 0;
			while (i < text.Length)
			{
				while (i < text.Length && text[i] == ' ') i++;
				if (i >= text.Length) break;
				int eq = text.IndexOf('=', i);
				if (eq < 0)
					throw new CommandError("push key=value ... (quote values with spaces: text=\"a b\")");
				var key = text.Substring(i, eq - i);
				i = eq + 1;
				string value;
				if (i < text.Length && text[i] == '"')
				{
					int end = text.IndexOf('"', i + 1);
					if (end < 0) end = text.Length;
					value = text.Substring(i + 1, end - i - 1);
					i = end + 1;
				}
				else
				{
					int end = text.IndexOf(' ', i);
					if (end < 0) end = text.Length;
					value = text.Substring(i, end - i);
					i = end;
				}
				d[key] = value;
			}
			return d;
		}

		/// <summary>A Firebase data message: delivered to the service declared for
		/// com.google.firebase.MESSAGING_EVENT, on a background thread, as Firebase does.</summary>
		static void Push(Dictionary<string, string> data)
		{
			Type service = null;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				service = types.FirstOrDefault(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t)
					&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions != null && f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
				if (service != null)
					break;
			}
			if (service == null)
			{
				Message("no service takes com.google.firebase.MESSAGING_EVENT: the message is dropped");
				return;
			}
			Message("push delivered to " + service.Name + ": " + string.Join(" ", data.Select(kv => kv.Key + "=" + kv.Value)));
			var svc = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(service);
			try
			{
				Task.Run(() => svc.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data))).GetAwaiter().GetResult();
			}
			catch (Exception e)
			{
				Message("the push service threw: " + e.GetType().Name + ": " + e.Message);
			}
		}

		static void Beacon(string rest)
		{
			var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 1 && parts[0].StartsWith("-"))
			{
				BleRadio.Take(parts[0].Substring(1));
				Message("radio: " + parts[0].Substring(1) + " out of range");
			}
			else if (parts.Length == 2 && int.TryParse(parts[1], out var rssi))
			{
				BleRadio.Put(parts[0], rssi);
				Message("radio: " + parts[0] + " in range, RSSI " + rssi);
			}
			else if (parts.Length != 0)
				Message("beacon NAME RSSI | beacon -NAME");
		}

		static string TrayText()
		{
			var sb = new StringBuilder("Notification tray:\n");
			var tray = Shiny.ShinyNotifications.Tray.ToList();
			if (tray.Count == 0)
				sb.Append("  (empty)\n");
			for (int i = 0; i < tray.Count; i++)
				sb.Append("  (").Append(i + 1).Append(") ").Append(tray[i].Title == null ? "" : Q(tray[i].Title) + ": ").Append(Q(tray[i].Message)).Append('\n');
			sb.Append("  'open N' opens one\n");
			return sb.ToString();
		}

		/// <summary>The user taps a notification in the tray: the app comes to the front and the
		/// activity gets the notification's intent (Shiny hands it to the app).</summary>
		static void OpenNotification(string n)
		{
			var tray = Shiny.ShinyNotifications.Tray.ToList();
			if (!int.TryParse(n, out var i) || i < 1 || i > tray.Count)
				throw new CommandError("no notification (" + n + ") in the tray ('tray' lists them)");
			if (state == ActivityState.Finished || activity == null)
				throw new CommandError("the app is closed");
			var intent = new Android.Content.Intent("android.intent.action.MAIN") { Notification = tray[i - 1] };
			ToForeground(intent);
		}
	}
}
