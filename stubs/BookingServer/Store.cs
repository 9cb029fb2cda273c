// Stand-in for the One Booking web service's data: company, users, resources, pools, bookings.
// Everything lives in memory, loaded anew from seed.json by every Store.Load.
using System.Globalization;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BookingServer;

public class Company { public string COD_AZIENDA, DES_AZIENDA; }

public class User
{
	public string USER, EMAIL, Password, RAG_SOC, PROFILO = "U", CULTURECODE = "it-IT", TIMEZONE_NAME = "W. Europe Standard Time", ORGANIZATION_UNIT;
	public bool PrivacyAccepted;
	public string PrivacyAcceptedAt, NotifyToken, NotifyDevice;
	public List<string> Favorites = new();
}

public class ResType { public string RESOURCES_KIND, ROOMTYPE, RESOURCES_CLASS, RESOURCES_ORDER, ICON_KEY, DESCRIPTION; }
public class Site { public string NODE_ID, NODE_DES; public List<Site> ChildLocations = new(); }
public class Svc { public string SERVICES_ID, SERVICES_DESC, SERVICES_TYPE, ICON; public int REQUIRED_QUANTITY; }
public class Slot { public string DESCRIPTION, HSTART, HEND; }
public class Cmd { public string CMD_ID, CMD_NAME; }

public class Resource
{
	public string RESOURCEID, RESOURCENAME, RESOURCE_KIND, RESOURCE_KIND_DES, ROOMTYPE, RESOURCE_CLASS, SITE, ICON_KEY, IMAGE_KEY, MAP_KEY, BTH_TEXT, PIN;
	public int CAPACITY_MAX, FLG_PIN_MAIL, MAX_BOOKING_DAYS = 60;
	public List<string> Features = new(), Services = new(), Endpoints = new();
	public List<Slot> Slots;
	public List<Cmd> Commands = new();
	public bool IsPool => Slots != null && Slots.Count > 0;
	// A pool's NODE_ID is the pool itself (an int id); a room's NODE_ID is its site node.
	public string NODE_ID => IsPool ? RESOURCEID : SITE;
}

public class Contact { public string OWNERID, CONTATCSID, FULLNAME, EMAILS, SIPADDRESS, ORIGIN; }

public class SeedBooking { public string RESOURCEID, OWNERID, SUBJECT, POOL, START, END, FLG_CONFIRM_STATUS = "1"; public int DAY; public bool CHECKEDIN; }

public class Settings
{
	public string apiversion = "1.0";
	public JsonObject parameters;
	public Dictionary<string, string> Documents = new();
}

public class Seed
{
	public Company Company;
	public Settings Settings;
	public List<User> Users = new();
	public List<ResType> ResourceTypes = new();
	public List<Site> Sites = new();
	public List<Svc> Services = new();
	public List<Resource> Resources = new();
	public List<Contact> Contacts = new();
	public Dictionary<string, string> Images = new();
	public List<SeedBooking> Bookings = new();
}

public class Booking
{
	public string UNIQUEID, MASTER_UNIQUEID, RESOURCEID, OWNERID, COMPANYID, SUBJECT = "", DESCRIPTION = "", POOL, FLG_CONFIRM_STATUS = "1";
	public DateTime Start, End;
	public DateTime? CheckInAt;
	public int PARTICIPANTS;
	public bool CheckedOut;
	public List<JsonObject> Attendees = new(), Services = new();
	public JsonObject Recurrence;
	public bool CheckedIn => CheckInAt != null;
	public bool Overlaps(DateTime s, DateTime e) => Start < e && s < End;
}

public class Session { public User User; public DateTime Expires; }

public class Store
{
	public const string DT = "yyyyMMddHHmmss";
	public static readonly JsonSerializerOptions SeedJson = new() { IncludeFields = true, PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

	public Seed Data;
	public List<Booking> Bookings = new();
	public Dictionary<string, Session> Tokens = new();
	public List<(string name, string mail, string company, DateTime at)> Registrations = new();
	public List<string> Log = new();   // room-controller commands and conference calls executed
	public readonly object Lock = new();
	int seq = 1000;

	public static DateTime Now => new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerMinute * TimeSpan.TicksPerMinute);

	public static Store Load(string path = null)
	{
		path ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
		var s = new Store { Data = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), SeedJson) };
		foreach (var sb in s.Data.Bookings)
		{
			var r = s.Res(sb.RESOURCEID);
			var day = DateTime.Today.AddDays(sb.DAY);
			var b = new Booking { UNIQUEID = s.NewId(), RESOURCEID = r.RESOURCEID, OWNERID = sb.OWNERID, COMPANYID = s.Data.Company.COD_AZIENDA, SUBJECT = sb.SUBJECT ?? "", POOL = sb.POOL, PARTICIPANTS = r.CAPACITY_MAX, FLG_CONFIRM_STATUS = sb.FLG_CONFIRM_STATUS };
			var slot = r.IsPool ? r.Slots.FirstOrDefault(x => x.DESCRIPTION == sb.POOL) ?? r.Slots[0] : null;
			b.POOL = slot?.DESCRIPTION;
			b.Start = day + TimeSpan.Parse(slot?.HSTART ?? sb.START, CultureInfo.InvariantCulture);
			b.End = day + TimeSpan.Parse(slot?.HEND ?? sb.END, CultureInfo.InvariantCulture);
			if (sb.CHECKEDIN) b.CheckInAt = b.Start;
			s.Bookings.Add(b);
		}
		return s;
	}

	public string NewId() => "B" + (++seq);
	public Resource Res(string id) => id == null ? null : Data.Resources.FirstOrDefault(r => r.RESOURCEID == id);
	public User UserById(string id) => Data.Users.FirstOrDefault(u => string.Equals(u.USER, id, StringComparison.OrdinalIgnoreCase));
	public Booking Find(string id) => id == null ? null : Bookings.FirstOrDefault(b => b.UNIQUEID == id);

	// ---- sites ----
	public List<Site> PathTo(string id, IEnumerable<Site> l = null)
	{
		foreach (var s in l ?? Data.Sites)
		{
			if (s.NODE_ID == id) return new() { s };
			var p = PathTo(id, s.ChildLocations);
			if (p != null) { p.Insert(0, s); return p; }
		}
		return null;
	}
	public string Location(Resource r) => string.Join(" / ", (PathTo(r.SITE) ?? new()).Select(s => s.NODE_DES));
	// True when the resource sits in one of the nodes or below it.
	public bool InSites(Resource r, IEnumerable<string> nodes) { var p = PathTo(r.SITE) ?? new(); return nodes.Any(n => p.Any(s => s.NODE_ID == n)); }

	// ---- availability ----
	public bool Active(Booking b) => !b.CheckedOut;
	public bool RoomBusy(Resource r, DateTime s, DateTime e, Booking except = null) =>
		Bookings.Any(b => b != except && b.RESOURCEID == r.RESOURCEID && b.Overlaps(s, e));
	public (DateTime s, DateTime e) SlotTimes(Slot sl, DateTime day) => (day.Date + TimeSpan.Parse(sl.HSTART, CultureInfo.InvariantCulture), day.Date + TimeSpan.Parse(sl.HEND, CultureInfo.InvariantCulture));
	public IEnumerable<Booking> InSlot(Resource pool, Slot sl, DateTime day, Booking except = null)
	{
		var (s, e) = SlotTimes(sl, day);
		return Bookings.Where(b => b != except && b.RESOURCEID == pool.RESOURCEID && Active(b) && b.Overlaps(s, e));
	}
	public int Used(Resource pool, Slot sl, DateTime day, Booking except = null) => InSlot(pool, sl, day, except).Count();
	public bool SlotFull(Resource pool, Slot sl, DateTime day, Booking except = null) => Used(pool, sl, day, except) >= pool.CAPACITY_MAX;
	public bool SlotPast(Slot sl, DateTime day) => SlotTimes(sl, day).e <= DateTime.Now;
	public DateTime MaxDate(Resource r) => DateTime.Today.AddDays(r.MAX_BOOKING_DAYS + 1).AddSeconds(-1);

	// ---- booking flags (follow the stored state) ----
	public bool Current(Booking b) { var n = DateTime.Now; return !b.CheckedOut && b.Start <= n && n < b.End; }
	public bool CanCheckIn(Booking b) { var n = DateTime.Now; return !b.CheckedIn && !b.CheckedOut && n >= b.Start.AddMinutes(-15) && n < b.End; }
	public bool CanDelete(Booking b) => b.Start > DateTime.Now;
	public Slot NextSlot(Resource pool, Booking b) => pool.Slots.Select(sl => (sl, t: SlotTimes(sl, b.Start))).Where(x => x.t.s >= b.End).OrderBy(x => x.t.s).Select(x => x.sl).FirstOrDefault();
	public bool CanExtend(Booking b)
	{
		var r = Res(b.RESOURCEID);
		if (!Current(b) || r == null) return false;
		if (!r.IsPool) return !RoomBusy(r, b.End, b.End.AddMinutes(30), b) && b.End.AddMinutes(30) <= MaxDate(r);
		var next = NextSlot(r, b);
		return next != null && !SlotFull(r, next, b.Start, b);
	}

	// ---- recurrence: every occurrence start date, from the first one on ----
	public static List<DateTime> Expand(DateTime start, JsonObject rec)
	{
		var res = new List<DateTime>();
		string S(string k) => rec[k]?.GetValueKind() == JsonValueKind.String ? (string)rec[k] : rec[k]?.ToString();
		int I(string k, int d) => int.TryParse(S(k), out var v) ? v : d;
		var every = Math.Max(1, I("RepeatEvery", 1));
		var after = S("Ends") == "ondate" ? 0 : Math.Max(1, I("EndsAfter", 1));
		var until = S("Ends") == "ondate" && DateTime.TryParse(S("EndsOn"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var u) ? u.Date : DateTime.MaxValue.Date;
		var wd = I("WeekDays", 0);
		if (wd == 0) wd = 1 << (((int)start.DayOfWeek + 6) % 7);
		var day0 = start.Date;
		for (int i = 0; res.Count < 200 && i < 3000; i++)
		{
			IEnumerable<DateTime> cands = S("Repeat") switch
			{
				"week" => Enumerable.Range(0, 7).Select(k => day0.AddDays(-(((int)day0.DayOfWeek + 6) % 7) + 7 * every * i + k)).Where(d => (wd & (1 << (((int)d.DayOfWeek + 6) % 7))) != 0),
				"month" => new[] { Nth(day0.AddMonths(every * i), S("Month"), S("Month2"), day0.Day) },
				"year" => new[] { Nth(new DateTime(day0.Year + every * i, Math.Clamp(I("YearMonth", day0.Month), 1, 12), 1), S("YearMode"), S("YearDay"), day0.Day) },
				_ => new[] { day0.AddDays(every * i) },
			};
			foreach (var d in cands.Where(d => d >= day0).OrderBy(d => d))
			{
				if (d > until || (after > 0 && res.Count >= after)) return res;
				res.Add(d + start.TimeOfDay);
			}
		}
		return res;
	}

	// The day of month ("d" + day number) or the nth ("1".."4") weekday ("MO".."SU") of the month of m.
	static DateTime Nth(DateTime m, string mode, string day, int dflt)
	{
		var first = new DateTime(m.Year, m.Month, 1);
		int last = DateTime.DaysInMonth(m.Year, m.Month);
		if (mode != null && int.TryParse(mode, out var n) && n >= 1 && n <= 5)
		{
			var idx = Array.IndexOf(new[] { "MO", "TU", "WE", "TH", "FR", "SA", "SU" }, day?.ToUpperInvariant());
			if (idx >= 0)
			{
				var d = first.AddDays((idx - ((int)first.DayOfWeek + 6) % 7 + 7) % 7 + 7 * (n - 1));
				return d.Month == m.Month ? d : d.AddDays(-7);
			}
		}
		return first.AddDays(Math.Min(int.TryParse(day, out var dd) ? dd : dflt, last) - 1);
	}

	// ---- images: a small solid-colour PNG with a darker frame, built here ----
	public static string Png(string hex, int w = 96, int h = 64)
	{
		hex = (hex ?? "#888888").TrimStart('#');
		byte R = Convert.ToByte(hex[..2], 16), G = Convert.ToByte(hex[2..4], 16), B = Convert.ToByte(hex[4..6], 16);
		var raw = new MemoryStream();
		for (int y = 0; y < h; y++)
		{
			raw.WriteByte(0);
			for (int x = 0; x < w; x++)
			{
				bool frame = x < 3 || y < 3 || x >= w - 3 || y >= h - 3;
				raw.WriteByte(frame ? (byte)(R / 2) : R); raw.WriteByte(frame ? (byte)(G / 2) : G); raw.WriteByte(frame ? (byte)(B / 2) : B);
			}
		}
		var z = new MemoryStream();
		using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
		var png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		var ihdr = new byte[13];
		BE(ihdr, 0, (uint)w); BE(ihdr, 4, (uint)h); ihdr[8] = 8; ihdr[9] = 2;
		Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", Array.Empty<byte>());
		return Convert.ToBase64String(png.ToArray());
	}
	static void BE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
	static void Chunk(Stream s, string type, byte[] data)
	{
		var buf = new byte[data.Length + 12];
		BE(buf, 0, (uint)data.Length);
		for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
		data.CopyTo(buf, 8);
		uint c = 0xFFFFFFFF;
		for (int i = 4; i < 8 + data.Length; i++) { c ^= buf[i]; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
		BE(buf, 8 + data.Length, ~c);
		s.Write(buf);
	}
}
