// Part of the phone stand-in: the screen as text. First line the page on screen and its title,
// then its toolbar and tabs, then one line per element; actionable elements carry a number [N]
// that the commands use (the numbers are made anew with every screen). Open dialogs come last,
// then the status line (network, notification tray, Bluetooth radio).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Shiny.BluetoothLE.Central;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Device
{
	public static partial class Phone
	{
		internal sealed class Target
		{
			public string Kind;             // what the element is, for messages
			public Element Element;
			public ListView List;           // a row: its list, group and index
			public int Group = -1, Index = -1;
			public Cell Cell;
			public TabbedPage Tabs;         // a tab: its tabbed page
			public Page Tab;
			public ToolbarItem ToolbarItem;
		}

		static List<Target> targets = new List<Target>();
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Cell, object> appearedCells =
			new System.Runtime.CompilerServices.ConditionalWeakTable<Cell, object>();

		/// <summary>The screen now (and the phone's messages since the last screen).</summary>
		public static string Screen()
		{
			EnsureBooted();
			string text;
			try
			{
				text = RunOnMainThread(Render);
			}
			catch (Exception e)
			{
				Crash(e);
				text = "(the screen could not be drawn)\n";
			}
			return TakeMessages() + text;
		}

		static string TakeMessages()
		{
			var sb = new StringBuilder();
			while (messages.TryDequeue(out var m))
				sb.Append("· ").Append(m).Append('\n');
			return sb.ToString();
		}

		sealed class Writer
		{
			public readonly StringBuilder Sb = new StringBuilder();
			public readonly List<Target> Targets = new List<Target>();

			public string Num(Target t)
			{
				Targets.Add(t);
				return "[" + Targets.Count + "] ";
			}

			public void Line(int depth, string text) => Sb.Append(new string(' ', 2 * depth)).Append(text).Append('\n');
		}

		static string Q(string s)
		{
			if (s == null)
				return "\"\"";
			s = s.Replace("\r\n", "\n").Replace("\n", " ↵ ");
			return "\"" + s + "\"";
		}

		static string Render()
		{
			var w = new Writer();
			if (state == ActivityState.Finished)
				w.Line(0, "(the app has closed)");
			else if (app == null)
				w.Line(0, "(the app is starting: nothing on screen yet)");
			else if (state == ActivityState.Stopped || state == ActivityState.Paused)
				w.Line(0, "(the app is in the background: 'resume' brings it back)");
			else
				RenderApp(w);

			var d = TopDialog;
			if (d != null && state != ActivityState.Finished)
				RenderDialog(w, d);
			w.Line(0, StatusLine());
			targets = w.Targets;
			return w.Sb.ToString();
		}

		static string PageName(Page p)
		{
			var t = p.GetType().Name;
			return string.IsNullOrEmpty(p.Title) ? "[" + t + "]" : Q(p.Title) + " [" + t + "]";
		}

		static void RenderApp(Writer w)
		{
			Sync();
			var chain = VisibleChain();
			if (chain.Count == 0)
			{
				w.Line(0, "(no page)");
				return;
			}
			var leaf = chain[chain.Count - 1];
			var where = chain.Count > 1 ? " in " + string.Join(" in ", chain.Take(chain.Count - 1).Reverse().Select(p => p.GetType().Name)) : "";
			w.Line(0, "== " + PageName(leaf) + where + (modal.Count > 0 ? " (modal)" : "") + " ==");

			for (int i = 0; i < chain.Count; i++)
			{
				var p = chain[i];
				if (p is NavigationPage nav && nav.CurrentPage != null && NavigationPage.GetHasNavigationBar(nav.CurrentPage))
					RenderToolbar(w, nav, chain.Skip(i + 1).ToList());
				if (p is TabbedPage tabs)
				{
					var sb = new StringBuilder("Tabs:");
					foreach (var child in tabs.Children)
					{
						sb.Append("  ").Append(w.Num(new Target { Kind = "tab", Tabs = tabs, Tab = child }));
						sb.Append(child == tabs.CurrentPage ? "*" + child.Title + "*" : child.Title);
					}
					w.Line(0, sb.ToString());
				}
				if (p is MasterDetailPage md)
					w.Line(0, md.IsPresented ? "(menu open)" : "(menu closed)");
			}

			if (chain.Any(p => p.IsBusy))
				w.Line(0, "(busy…)");
			var enabled = chain.All(p => p.IsEnabled);
			if (leaf is ContentPage cp && cp.Content != null)
				Walk(w, cp.Content, 0, enabled);
			else if (!(leaf is ContentPage))
				foreach (var child in ((IElementController)leaf).LogicalChildren.OfType<View>())
					Walk(w, child, 0, enabled);
		}

		static void RenderToolbar(Writer w, NavigationPage nav, List<Page> below)
		{
			var sb = new StringBuilder("Toolbar: ");
			var title = nav.CurrentPage.Title;
			if (nav.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(nav.CurrentPage))
				sb.Append("← ");
			sb.Append(Q(title));
			if (renderers.TryGetValue(nav, out var r) && r.Title != null)
			{
				r.Title.Text = title;
				var font = r.Title.Typeface?.ToString() ?? "sans-serif";
				sb.Append("  (font ").Append(font);
				if (r.Title.TextAlignment == Android.Views.TextAlignment.Center)
					sb.Append(", centred");
				sb.Append(')');
			}
			foreach (var item in below.SelectMany(p => p.ToolbarItems))
				sb.Append("  ").Append(w.Num(new Target { Kind = "toolbar item", ToolbarItem = item })).Append(Q(item.Text));
			w.Line(0, sb.ToString());
			var titleView = NavigationPage.GetTitleView(nav.CurrentPage);
			if (titleView != null)
				Walk(w, titleView, 1, true);
		}

		static bool Tappable(Element e) =>
			e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

		static string Flags(VisualElement v, bool enabled) => enabled ? "" : " (disabled)";

		/// <summary>An element that throws while shown (a template that fails, say) is shown as the
		/// error, and the exception goes to the phone's messages; the rest of the screen still shows.</summary>
		static void Walk(Writer w, Element e, int depth, bool enabled)
		{
			try
			{
				WalkCore(w, e, depth, enabled);
			}
			catch (Exception ex)
			{
				ShowError(w, depth, ex);
			}
		}

		static void ShowError(Writer w, int depth, Exception ex)
		{
			w.Line(depth, "!! " + ex.GetType().Name + ": " + ex.Message);
			Crash(ex);
		}

		static void WalkCore(Writer w, Element e, int depth, bool enabled)
		{
			if (e is VisualElement ve)
			{
				if (!ve.IsVisible || InZeroRow(ve))
					return;
				enabled = enabled && ve.IsEnabled;
			}
			var tap = Tappable(e);
			string N(string kind) => w.Num(new Target { Kind = kind, Element = e });
			switch (e)
			{
				case Label l:
					var text = l.FormattedText != null ? l.FormattedText.ToString() : l.Text;
					if (string.IsNullOrEmpty(text) && !tap)
						return;
					w.Line(depth, (tap ? N("label") : "") + "Label " + Q(text) + (tap ? " (tap)" : "") + Flags(l, enabled || !tap));
					return;
				case Entry en:
					w.Line(depth, N("entry") + "Entry " + Q(en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('•', en.Text.Length) : en.Text)
						+ (string.IsNullOrEmpty(en.Placeholder) ? "" : " placeholder " + Q(en.Placeholder))
						+ (en.IsPassword ? " (password)" : "") + (en.IsReadOnly ? " (read-only)" : "") + Flags(en, enabled));
					return;
				case Editor ed:
					w.Line(depth, N("editor") + "Editor " + Q(ed.Text)
						+ (string.IsNullOrEmpty(ed.Placeholder) ? "" : " placeholder " + Q(ed.Placeholder)) + Flags(ed, enabled));
					return;
				case SearchBar sbar:
					w.Line(depth, N("search bar") + "SearchBar " + Q(sbar.Text)
						+ (string.IsNullOrEmpty(sbar.Placeholder) ? "" : " placeholder " + Q(sbar.Placeholder)) + Flags(sbar, enabled));
					return;
				case Button b:
					w.Line(depth, N("button") + "Button " + Q(b.Text) + Flags(b, enabled));
					return;
				case ImageButton ib:
					w.Line(depth, N("image button") + "ImageButton " + Q(SourceName(ib.Source)) + Flags(ib, enabled));
					return;
				case Switch sw:
					w.Line(depth, N("switch") + "Switch " + (sw.IsToggled ? "on" : "off") + Flags(sw, enabled));
					return;
				case CheckBox cb:
					w.Line(depth, N("check box") + "CheckBox " + (cb.IsChecked ? "[x]" : "[ ]") + Flags(cb, enabled));
					return;
				case Picker pk:
					var choices = pk.Items.Take(12).ToList();
					w.Line(depth, N("picker") + "Picker" + (string.IsNullOrEmpty(pk.Title) ? "" : " " + Q(pk.Title)) + ": "
						+ (pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? Q(pk.Items[pk.SelectedIndex]) : "(none)")
						+ "  choices: " + string.Join(" | ", choices) + (pk.Items.Count > choices.Count ? " | …" : "") + Flags(pk, enabled));
					return;
				case DatePicker dp:
					w.Line(depth, N("date picker") + "DatePicker " + dp.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + Flags(dp, enabled));
					return;
				case TimePicker tp:
					w.Line(depth, N("time picker") + "TimePicker " + new DateTime(1, 1, 1).Add(tp.Time).ToString("HH:mm", CultureInfo.InvariantCulture) + Flags(tp, enabled));
					return;
				case ActivityIndicator ai:
					if (ai.IsRunning)
						w.Line(depth, "ActivityIndicator (running)");
					return;
				case WebView wv:
					w.Line(depth, "WebView " + (wv.Source is UrlWebViewSource u ? u.Url : wv.Source is HtmlWebViewSource h ? Q(Shorten(HtmlText(h.Html), 300)) : ""));
					return;
				case Image img:
					if (tap)
						w.Line(depth, N("image") + "Image " + Q(SourceName(img.Source)) + " (tap)" + Flags(img, enabled));
					return;
				case ListView lv:
					RenderList(w, lv, depth, enabled);
					return;
			}
			if (tap)
			{
				w.Line(depth, N("tap area") + "tap area (" + e.GetType().Name + "):" + Flags((VisualElement)e, enabled));
				depth++;
			}
			foreach (var child in Children(e))
				Walk(w, child, depth, enabled);
		}

		/// <summary>A grid child whose only row has an absolute height of 0 takes no room: Android shows nothing of it.</summary>
		static bool InZeroRow(VisualElement v)
		{
			if (!(v.Parent is Grid g) || Grid.GetRowSpan(v) != 1 || Grid.GetRow(v) >= g.RowDefinitions.Count)
				return false;
			var h = g.RowDefinitions[Grid.GetRow(v)].Height;
			return h.IsAbsolute && h.Value == 0;
		}

		static IEnumerable<Element> Children(Element e)
		{
			var children = ((IElementController)e).LogicalChildren;
			if (e is Grid)
				return children.OrderBy(c => c is BindableObject b ? Grid.GetRow(b) : 0).ThenBy(c => c is BindableObject b ? Grid.GetColumn(b) : 0).ToList();
			return children.ToList();
		}

		static string SourceName(ImageSource s)
		{
			switch (s)
			{
				case FileImageSource f: return f.File;
				case UriImageSource u: return u.Uri?.ToString();
				case null: return "";
				default: return s.GetType().Name;
			}
		}

		/// <summary>The text a web page shows (its title and head left out).</summary>
		static string HtmlText(string html)
		{
			if (html == null)
				return "";
			var body = System.Text.RegularExpressions.Regex.Replace(html, "<head[\\s\\S]*?</head>", " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			body = System.Text.RegularExpressions.Regex.Replace(body, "<[^>]+>", " ");
			return System.Text.RegularExpressions.Regex.Replace(System.Net.WebUtility.HtmlDecode(body), "\\s+", " ").Trim();
		}

		static string Shorten(string s, int n) => s == null ? "" : s.Length <= n ? s : s.Substring(0, n) + "…";

		static void RenderList(Writer w, ListView lv, int depth, bool enabled)
		{
			enabled = enabled && lv.IsEnabled;
			var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
			var pull = lv.IsPullToRefreshEnabled ? (lv.IsRefreshing ? " (refreshing…)" : " (pull to refresh: refresh N)") : "";
			var head = (lv.IsPullToRefreshEnabled ? w.Num(new Target { Kind = "list", Element = lv }) : "") + "ListView" + pull;
			if (lv.Header is View hv)
				Walk(w, hv, depth, enabled);
			else if (lv.Header is string hs)
				w.Line(depth, "Label " + Q(hs));
			if (lv.IsGroupingEnabled)
			{
				int rows = 0;
				for (int g = 0; g < items.Count; g++)
					rows += items.GetGroup(g).Count;
				w.Line(depth, head + " (" + items.Count + " groups, " + rows + " rows)");
				for (int g = 0; g < items.Count; g++)
				{
					var group = items.GetGroup(g);
					var header = group.HeaderContent;
					if (header != null)
					{
						Appeared(header);
						w.Line(depth + 1, "group " + (g + 1) + ":");
						RenderCell(w, header, depth + 2, enabled);
					}
					for (int i = 0; i < group.Count; i++)
						RenderRow(w, lv, group[i], g, i, depth + 1, enabled);
				}
			}
			else
			{
				w.Line(depth, head + " (" + items.Count + " rows)");
				for (int i = 0; i < items.Count && i < 200; i++)
				{
					try
					{
						RenderRow(w, lv, items[i], -1, i, depth + 1, enabled);
					}
					catch (Exception ex)
					{
						ShowError(w, depth + 1, ex);
					}
				}
			}
			if (lv.Footer is View fv)
				Walk(w, fv, depth, enabled);
			else if (lv.Footer is string fs)
				w.Line(depth, "Label " + Q(fs));
		}

		/// <summary>
		/// A cell gets Appearing only the first time this stub draws it, since the weak table
		/// remembers every cell it has seen. Xamarin.Forms raises Appearing each time the cell is
		/// added to the visual layout again.
		/// </summary>
		static void Appeared(Cell c)
		{
			if (appearedCells.TryGetValue(c, out _))
				return;
			appearedCells.Add(c, null);
			c.SendAppearing();
		}

		static void RenderRow(Writer w, ListView lv, Cell cell, int group, int index, int depth, bool enabled)
		{
			Appeared(cell);
			var selected = lv.SelectedItem != null && Equals(lv.SelectedItem, cell.BindingContext) ? " (selected)" : "";
			var rowEnabled = enabled && cell.IsEnabled;
			w.Line(depth, w.Num(new Target { Kind = "row", List = lv, Group = group, Index = index, Cell = cell }) + "row " + (index + 1) + selected + ":" + (rowEnabled ? "" : " (disabled)"));
			RenderCell(w, cell, depth + 1, rowEnabled);
		}

		static void RenderCell(Writer w, Cell cell, int depth, bool enabled)
		{
			switch (cell)
			{
				case ViewCell vc:
					if (vc.View != null)
						Walk(w, vc.View, depth, enabled);
					break;
				case SwitchCell sc:
					w.Line(depth, w.Num(new Target { Kind = "switch", Element = sc }) + "Switch " + Q(sc.Text) + " " + (sc.On ? "on" : "off"));
					break;
				case EntryCell ec:
					w.Line(depth, w.Num(new Target { Kind = "entry", Element = ec }) + "Entry " + Q(ec.Label) + " " + Q(ec.Text));
					break;
				case TextCell tc:
					w.Line(depth, "Label " + Q(tc.Text) + (string.IsNullOrEmpty(tc.Detail) ? "" : "  " + Q(tc.Detail)));
					break;
			}
		}

		static void RenderDialog(Writer w, OpenDialog d)
		{
			int behind;
			lock (dialogs) behind = dialogs.Count - 1;
			if (d.Alert != null)
			{
				var a = d.Alert;
				w.Line(0, "+-- Alert " + Q(a.Title));
				if (!string.IsNullOrEmpty(a.Message))
					w.Line(0, "|   " + a.Message.Replace("\n", "\n|   "));
				var buttons = new List<string>();
				if (a.Accept != null) buttons.Add(a.Accept);
				if (a.Cancel != null) buttons.Add(a.Cancel);
				w.Line(0, "+-- answer: " + string.Join(" | ", buttons));
			}
			else if (d.Sheet != null)
			{
				var s = d.Sheet;
				w.Line(0, "+-- ActionSheet " + Q(s.Title));
				var buttons = new List<string>();
				if (s.Destruction != null) buttons.Add(s.Destruction);
				buttons.AddRange(s.Buttons ?? Enumerable.Empty<string>());
				if (s.Cancel != null) buttons.Add(s.Cancel);
				foreach (var b in buttons)
					w.Line(0, "|   " + b);
				w.Line(0, "+-- answer: one of the above");
			}
			else if (d.Prompt != null)
			{
				var p = d.Prompt;
				w.Line(0, "+-- Prompt " + Q(p.Title));
				if (!string.IsNullOrEmpty(p.Message))
					w.Line(0, "|   " + p.Message);
				w.Line(0, "|   text: " + Q(p.InitialValue) + (string.IsNullOrEmpty(p.Placeholder) ? "" : " placeholder " + Q(p.Placeholder)));
				w.Line(0, "+-- answer: =text (then " + p.Accept + ") | " + p.Accept + " | " + p.Cancel);
			}
			if (behind > 0)
				w.Line(0, "(" + behind + " more dialog(s) behind)");
		}

		static string StatusLine()
		{
			var net = Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None ? "off" : "on";
			var tray = Shiny.ShinyNotifications.Tray.Count;
			var radio = BleRadio.Devices;
			return "-- network " + net + " · tray " + tray + " · radio " +
				(radio.Count == 0 ? "(nothing in range)" : string.Join(", ", radio.Select(d => d.Name + " " + d.Rssi)));
		}
	}
}
