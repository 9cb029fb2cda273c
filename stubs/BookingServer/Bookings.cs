// Stand-in for the One Booking web service: the booking services (my bookings, details, agenda,
// check-in, editbooking, calendarbooking2, pool time slots). Rules are applied to the stored bookings.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BookingServer;

public sealed partial class Server
{
	static Booking Own(Call c) => c.S.Find(c["uniqueid"]);
	static bool IsOwner(Booking b, User u) => Eq(b.OWNERID, u.USER);
	static bool Attends(Booking b, User u) => IsOwner(b, u) || b.Attendees.Any(a => Eq(Str(a["EMAIL"]), u.EMAIL));

	/// <summary>A booking as BookingItem (level 0), BookingItemDetails (1) or Meeting (2), flags from its real state.</summary>
	static JsonObject BookingJson(Call c, Booking b, int level)
	{
		var S = c.S; var r = S.Res(b.RESOURCEID); var owner = S.UserById(b.OWNERID);
		var o = new JsonObject
		{
			["RESOURCEID"] = b.RESOURCEID, ["COMPANYID"] = b.COMPANYID, ["UNIQUEID"] = b.UNIQUEID, ["RESOURCENAME"] = r.RESOURCENAME, ["ROOMTYPE"] = r.ROOMTYPE,
			["PIN"] = Attends(b, c.Me) ? r.PIN : null, ["FLG_PIN_MAIL"] = r.FLG_PIN_MAIL, ["FLG_CONFIRM_STATUS"] = b.FLG_CONFIRM_STATUS,
			["STARTDATE"] = F(b.Start), ["ENDDATE"] = F(b.End), ["FLAG_CORRENTE"] = S.Current(b) ? "1" : "0",
			["EVENT_EMAIL"] = owner?.EMAIL, ["USERID"] = b.OWNERID, ["USER_DESC"] = owner?.RAG_SOC ?? b.OWNERID, ["OWNERID"] = b.OWNERID, ["OWNER_ATENDEE"] = owner?.EMAIL,
			["RESOURCE_LOCATION"] = S.Location(r), ["LIVELLO_ACCESSO"] = "1", ["CHECK_IN_STATUS"] = b.CheckedIn ? "1" : "0",
			["BTH_UUID"] = Str(S.Data.Settings.parameters?["beaconuuid"]), ["BTH_TEXT"] = r.BTH_TEXT ?? "", ["ICON_KEY"] = r.ICON_KEY, ["IMAGE_KEY"] = r.IMAGE_KEY,
			["RESOURCES_KIND"] = r.RESOURCE_KIND, ["PARTICIPANTS"] = b.PARTICIPANTS, ["SUBJECT"] = b.SUBJECT ?? "", ["DESCRIPTION"] = b.DESCRIPTION ?? "", ["Message"] = "",
			["POOL"] = b.POOL, ["NODE_POOL"] = r.IsPool ? 1 : null, ["NODEID"] = r.NODE_ID, ["NODE_ID"] = r.NODE_ID, ["RESOURCE_CLASS"] = r.RESOURCE_CLASS,
			["FLG_CHECKIN"] = S.CanCheckIn(b) ? "1" : "0", ["FLG_VIDEO"] = r.Features.Contains("VIDEO") ? "1" : "0",
			["MASTER_UNIQUEID"] = b.MASTER_UNIQUEID, ["MASTER_CUSTOM"] = null,
		};
		if (level == 1)
		{
			o["PRIVATE_OWNER"] = 0; o["OWNER_USER"] = owner?.RAG_SOC; o["PRIVATE_SUBJECT"] = 0; o["RESOURCE_OULOCATION"] = S.Location(r); o["CONFIRM_USERID"] = null;
			o["CHECK_IN"] = b.CheckedIn ? "1" : "0"; o["CHECK_IN_DATA"] = b.CheckInAt == null ? "" : F(b.CheckInAt.Value);
			o["FLG_DELETE"] = S.CanDelete(b) ? "1" : "0"; o["FLG_BREAK"] = S.Current(b) ? "1" : "0"; o["FLG_EXTEND"] = S.CanExtend(b) ? "1" : "0";
			o["FLG_CONFERENCE"] = r.Endpoints.Count > 0 ? "1" : "0"; o["FLG_DOMOTICA"] = r.Commands.Count > 0 ? "1" : "0";
			o["resources"] = new JsonArray(new JsonObject { ["RESOURCEID"] = b.RESOURCEID, ["partecipants"] = new JsonArray(), ["services"] = new JsonArray() });
		}
		if (level == 2) { o["TYPE"] = "B"; o["USER_EMAIL"] = owner?.EMAIL ?? b.OWNERID; o["FLG_EXCHANGE"] = 0; o["ALLDAY"] = "0"; }
		return o;
	}

	static IResult GetPrivateMeetings(Call c) =>
		L(c.S.Bookings.Where(b => Attends(b, c.Me) && b.End > DateTime.Now && !b.CheckedOut).OrderBy(b => b.Start).Select(b => BookingJson(c, b, 0)));

	static IResult GetMeetingDetails(Call c)
	{
		var b = Own(c);
		if (b == null) return E1(404, "Prenotazione inesistente");
		var el = new JsonObject { ["response"] = new JsonArray(BookingJson(c, b, 1)) };
		if (b.Recurrence != null) el["recurrence"] = b.Recurrence.DeepClone();
		return Json(new JsonArray(el));
	}

	static IResult GetResourceAgenda(Call c)
	{
		var r = c.S.Res(c["RESOURCEID"]) ?? c.S.Res(c["POOLID"]);
		DateTime s = P(c["STARTDATE"]) ?? DateTime.Today, e = P(c["ENDDATE"]) ?? s.Date.AddDays(1);
		if (r == null) return L(Array.Empty<JsonNode>());
		var list = c.S.Bookings.Where(b => b.RESOURCEID == r.RESOURCEID && b.Overlaps(s, e) && (!r.IsPool || !b.CheckedOut));
		// For a pool the caller's own booking comes first (BookingDetail reads its check-in status from entry 0).
		list = r.IsPool ? list.OrderByDescending(b => IsOwner(b, c.Me)).ThenBy(b => b.Start) : list.OrderBy(b => b.Start);
		return L(list.Select(b => BookingJson(c, b, 2)));
	}

	static IResult CalendarCheckIn(Call c)
	{
		var b = Own(c);
		if (b == null) return G("Prenotazione inesistente");
		if (c["resourceid"] != null && c["resourceid"] != b.RESOURCEID) return G("La prenotazione non è di questa risorsa");
		if (!Attends(b, c.Me)) return G("Check-in consentito solo a organizzatore e partecipanti");
		if (b.CheckedIn) return G("Check-in già eseguito");
		if (b.CheckedOut || b.End <= DateTime.Now) return G("Prenotazione conclusa");
		if (!c.S.CanCheckIn(b)) return G("Check-in possibile da 15 minuti prima dell'inizio");
		b.CheckInAt = Store.Now;
		return G();
	}

	static IResult EditBooking(Call c)
	{
		var S = c.S; var b = Own(c); var task = c["task"];
		if (b == null) return E1(404, "Prenotazione inesistente");
		if (!IsOwner(b, c.Me)) return E1(403, "Operazione consentita solo all'organizzatore");
		switch (task)
		{
			case "D":
				var master = c["masteruniqueid"];
				if (!string.IsNullOrEmpty(master))
				{
					if (b.MASTER_UNIQUEID != master) return E1(400, "La prenotazione non appartiene a questa ricorrenza");
					var del = S.Bookings.Where(x => x.MASTER_UNIQUEID == master && S.CanDelete(x)).ToList();
					if (del.Count == 0) return E1(400, "Nessuna istanza futura da cancellare");
					S.Bookings.RemoveAll(del.Contains);
					return Done(b);
				}
				if (!S.CanDelete(b)) return E1(400, "Prenotazione in corso o conclusa: non cancellabile");
				S.Bookings.Remove(b);
				return Done(b);
			case "30":
				if (S.Res(b.RESOURCEID).IsPool) return E1(400, "Per le postazioni si prenota la fascia oraria successiva");
				if (!S.Current(b)) return E1(400, "La prenotazione non è in corso");
				if (!S.CanExtend(b)) return E1(409, "Risorsa non disponibile nei 30 minuti successivi");
				b.End = b.End.AddMinutes(30);
				return Done(b);
			case "BK":
				return CheckOut(S, b);
		}
		return E1(400, "Operazione non supportata: " + task);
	}

	static IResult CheckOut(Store S, Booking b)
	{
		if (!S.Current(b)) return E1(400, "La prenotazione non è in corso");
		b.End = Store.Now < b.Start ? b.Start : Store.Now;
		b.CheckedOut = true;
		return Done(b);
	}

	/// <summary>calendarbooking2: task I (new), U (update), EX (pool extend), BK (pool/park check-out), PI (park check-in).</summary>
	static IResult CalendarBooking2(Call c)
	{
		var S = c.S; JsonObject md;
		try { var n = JsonNode.Parse(c["meetingdata"] ?? ""); md = (n as JsonArray)?.FirstOrDefault() as JsonObject ?? n as JsonObject; }
		catch (JsonException) { md = null; }
		if (md == null) return E1(400, "meetingdata mancante o non valido");
		var task = c["task"] ?? "I";
		var uid = c["uniqueid"] ?? Str(md["UNIQUEID"]);
		var r = S.Res(Str(md["RESOURCEID"])) ?? S.Res(Str(md["NODEID"])) ?? S.Res(Str(md["NODE_ID"]));
		if (task == "I") return r == null ? E1(404, "Risorsa inesistente") : Place(c, r, md, 0, null, null);

		if (task == "PI")
		{
			if (r == null || !r.IsPool) return E1(404, "Parcheggio inesistente");
			var day = (P(Str(md["STARTDATE"])) ?? DateTime.Today).Date;
			if (day != DateTime.Today) return E1(400, "L'accesso è possibile solo per oggi");
			var sl = r.Slots.FirstOrDefault(x => x.DESCRIPTION == Str(md["POOL"])) ?? r.Slots.FirstOrDefault(x => !S.SlotPast(x, day) && S.SlotTimes(x, day).s <= DateTime.Now);
			if (sl == null || S.SlotPast(sl, day)) return E1(400, "Nessuna fascia oraria aperta");
			if (S.InSlot(r, sl, day).Any(x => IsOwner(x, c.Me))) return E1(409, "Hai già un posto prenotato oggi");
			if (S.SlotFull(r, sl, day)) return E1(409, "Nessun posto libero");
			var t = S.SlotTimes(sl, day);
			var nb = new Booking { UNIQUEID = S.NewId(), RESOURCEID = r.RESOURCEID, OWNERID = c.Me.USER, COMPANYID = S.Data.Company.COD_AZIENDA, SUBJECT = r.RESOURCENAME, POOL = sl.DESCRIPTION, PARTICIPANTS = 1, Start = Store.Now < t.s ? t.s : Store.Now, End = t.e, CheckInAt = Store.Now };
			S.Bookings.Add(nb);
			return Done(nb);
		}

		var b = S.Find(uid);
		if (b == null && task == "BK" && r != null)   // parking check-out: the app may not know its UNIQUEID
			b = S.Bookings.FirstOrDefault(x => x.RESOURCEID == r.RESOURCEID && IsOwner(x, c.Me) && S.Current(x));
		if (b == null) return E1(404, "Prenotazione inesistente");
		if (!IsOwner(b, c.Me)) return E1(403, "Operazione consentita solo all'organizzatore");
		var br = S.Res(b.RESOURCEID);
		switch (task)
		{
			case "BK": return CheckOut(S, b);
			case "EX":
				if (!br.IsPool) return E1(400, "Operazione valida solo per le postazioni");
				if (!S.Current(b)) return E1(400, "La prenotazione non è in corso");
				var sl = br.Slots.FirstOrDefault(x => x.DESCRIPTION == Str(md["POOL"]));
				if (sl == null) return E1(400, "Fascia oraria inesistente");
				var t = S.SlotTimes(sl, b.Start);
				if (t.e <= b.End) return E1(400, "La fascia è già compresa nella prenotazione");
				if (t.s > b.End) return E1(400, "La fascia non è contigua alla prenotazione");
				if (S.SlotFull(br, sl, b.Start, b)) return E1(409, "Fascia oraria esaurita");
				b.End = t.e; b.POOL = sl.DESCRIPTION;
				return Done(b);
			case "U":
				if (!S.CanDelete(b)) return E1(400, "Prenotazione in corso o conclusa: non modificabile");
				var master = c["masteruniqueid"];
				var series = !string.IsNullOrEmpty(master) && master == b.MASTER_UNIQUEID;
				return series ? Place(c, br, md, 2, S.Bookings.Where(x => x.MASTER_UNIQUEID == master && S.CanDelete(x)).ToList(), b) : Place(c, br, md, 1, new List<Booking> { b }, b);
		}
		return E1(400, "Operazione non supportata: " + task);
	}

	/// <summary>
	/// Creates (mode 0), rewrites one booking (1) or a whole series from this occurrence on (2) from meetingdata: times (pool: from the POOL slot on the
	/// STARTDATE day), recurrence, subject, note, attendees, services; checks every rule before storing anything.
	/// </summary>
	static IResult Place(Call c, Resource r, JsonObject md, int mode, List<Booking> replace, Booking tmpl)
	{
		var S = c.S;
		DateTime s0, e0; Slot slot = null;
		if (r.IsPool)
		{
			slot = r.Slots.FirstOrDefault(x => x.DESCRIPTION == Str(md["POOL"]));
			if (slot == null) return E1(400, "Selezionare una fascia oraria valida");
			var day = P(Str(md["STARTDATE"]));
			if (day == null) return E1(400, "Data non valida");
			(s0, e0) = S.SlotTimes(slot, day.Value);
		}
		else
		{
			var s = P(Str(md["STARTDATE"])); var e = P(Str(md["ENDDATE"]));
			if (s == null || e == null) return E1(400, "Date non valide");
			if (e <= s) return E1(400, "La fine deve essere successiva all'inizio");
			(s0, e0) = (s.Value, e.Value);
		}
		var subject = Str(md["SUBJECT"]) ?? "";
		if (r.RESOURCE_CLASS == "C" && string.IsNullOrWhiteSpace(subject)) return E1(400, "L'oggetto è obbligatorio");
		var res0 = (md["resources"] as JsonArray)?.FirstOrDefault() as JsonObject;
		var att = new List<JsonObject>();
		foreach (var a in (res0?["partecipants"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
			if (!att.Any(x => Eq(Str(x["FULLNAME"]), Str(a["FULLNAME"]))))
				att.Add(new JsonObject { ["FULLNAME"] = Str(a["FULLNAME"]), ["EMAIL"] = Str(a["EMAIL"]), ["SIPADDRESS"] = Str(a["SIPADDRESS"]) });
		if (!r.IsPool && att.Count + 1 > r.CAPACITY_MAX) return E1(400, $"Troppi partecipanti: la capienza di {r.RESOURCENAME} è {r.CAPACITY_MAX}");
		var svcs = new List<JsonObject>();
		foreach (var a in (res0?["services"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
		{
			var id = Str(a["SERVICES_ID"]);
			var sv = S.Data.Services.FirstOrDefault(x => x.SERVICES_ID == id);
			if (sv == null || !r.Services.Contains(id)) return E1(400, $"Servizio {Str(a["SERVICES_DESC"]) ?? id} non disponibile per {r.RESOURCENAME}");
			var q = Str(a["SERVICES_QUANTITY"]);
			var j = ServiceJson(sv, r); j["SERVICES_QUANTITY"] = string.IsNullOrWhiteSpace(q) ? "1" : q; j["SERVICES_NOTE"] = Str(a["SERVICES_NOTE"]) ?? "";
			if (!svcs.Any(x => Str(x["SERVICES_ID"]) == id)) svcs.Add(j);
		}
		// Recurrence: sent with a new booking or a series edit; a series edit without one keeps the stored one.
		var rec = mode == 1 ? null : NormRecurrence(md["Recurrence"] as JsonObject) ?? (mode == 2 ? tmpl.Recurrence : null);
		var starts = rec != null ? Store.Expand(s0, rec) : new List<DateTime> { s0 };
		var occ = starts.Select(d => r.IsPool ? S.SlotTimes(slot, d) : (s: d, e: d + (e0 - s0))).ToList();

		replace ??= new List<Booking>();
		S.Bookings.RemoveAll(replace.Contains);
		string err = null;
		foreach (var (s, e) in occ)
		{
			var when = s.ToString("dd/MM/yyyy HH:mm");
			if (e <= DateTime.Now) err = $"Non è possibile prenotare nel passato ({when})";
			else if (e > S.MaxDate(r)) err = $"{r.RESOURCENAME} non è prenotabile oltre il {S.MaxDate(r):dd/MM/yyyy}";
			else if (!r.IsPool && S.RoomBusy(r, s, e)) err = $"{r.RESOURCENAME} non disponibile il {when}";
			else if (r.IsPool && S.InSlot(r, slot, s).Any(x => IsOwner(x, c.Me))) err = $"Hai già una prenotazione in {r.RESOURCENAME} per {slot.DESCRIPTION} del {s:dd/MM/yyyy}";
			else if (r.IsPool && S.SlotFull(r, slot, s)) err = $"{slot.DESCRIPTION} del {s:dd/MM/yyyy}: nessun posto libero";
			if (err != null) break;
		}
		if (err == null && occ.Count == 0) err = "La ricorrenza non produce nessuna data";
		if (err != null) { S.Bookings.AddRange(replace); return E1(409, err); }

		var master = tmpl?.MASTER_UNIQUEID ?? (rec != null ? "M" + S.NewId()[1..] : null);
		var made = new List<Booking>();
		for (int i = 0; i < occ.Count; i++)
		{
			var nb = i == 0 && tmpl != null ? tmpl : new Booking { UNIQUEID = S.NewId(), OWNERID = tmpl?.OWNERID ?? c.Me.USER, RESOURCEID = r.RESOURCEID, COMPANYID = Str(md["COMPANYID"]) ?? S.Data.Company.COD_AZIENDA };
			nb.Start = occ[i].s; nb.End = occ[i].e; nb.POOL = slot?.DESCRIPTION; nb.SUBJECT = subject; nb.DESCRIPTION = Str(md["DESCRIPTION"]) ?? "";
			nb.PARTICIPANTS = r.IsPool ? 1 : Math.Max(Int(md["PARTICIPANTS"]), att.Count + 1);
			nb.Attendees = att.Select(a => (JsonObject)a.DeepClone()).ToList(); nb.Services = svcs.Select(a => (JsonObject)a.DeepClone()).ToList();
			nb.Recurrence = mode == 1 ? tmpl.Recurrence : (JsonObject)rec?.DeepClone();
			nb.MASTER_UNIQUEID = mode == 1 || rec != null ? master : null;
			made.Add(nb);
		}
		S.Bookings.AddRange(made);
		return Done(made[0]);
	}

	/// <summary>RecurrenceData with every member present and ints never null; null when nothing repeats.</summary>
	static JsonObject NormRecurrence(JsonObject r)
	{
		var rep = Str(r?["Repeat"]);
		if (string.IsNullOrEmpty(rep)) return null;
		var on = DateTime.TryParse(Str(r["EndsOn"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.Today;
		return new JsonObject
		{
			["Repeat"] = rep, ["Month"] = Str(r["Month"]) ?? "d", ["Month2"] = Str(r["Month2"]) ?? "1", ["YearMode"] = Str(r["YearMode"]) ?? "d", ["YearDay"] = Str(r["YearDay"]) ?? "1",
			["YearMonth"] = Str(r["YearMonth"]) ?? "1", ["WeekDays"] = Math.Clamp(Int(r["WeekDays"]), 0, 127), ["RepeatEvery"] = Math.Max(1, Int(r["RepeatEvery"], 1)),
			["Ends"] = Str(r["Ends"]) == "ondate" ? "ondate" : "after", ["EndsAfter"] = Math.Max(1, Int(r["EndsAfter"], 1)), ["EndsOn"] = on.ToString("yyyy-MM-dd'T'HH:mm:ss"),
		};
	}

	static IResult GetPoolTimeSlots(Call c)
	{
		var S = c.S; var id = c["poolid"] ?? c["resourceid"];
		var day = P(c["date"], "yyyyMMdd") ?? DateTime.Today;
		var r = S.Res(id);
		// Pool extend sends the slot description as poolid: find the pool holding such a slot, the caller's first.
		if (r == null || !r.IsPool)
			r = S.Data.Resources.Where(x => x.IsPool && x.Slots.Any(sl => sl.DESCRIPTION == id))
				.OrderByDescending(x => S.Bookings.Any(b => b.RESOURCEID == x.RESOURCEID && IsOwner(b, c.Me) && b.Start.Date == day)).FirstOrDefault();
		if (r == null) return L(Array.Empty<JsonNode>());
		return L(r.Slots.Select(sl => (JsonNode)new JsonObject
		{
			["POOLID"] = int.TryParse(r.RESOURCEID, out var pid) ? pid : 0, ["DESCRIPTION"] = sl.DESCRIPTION, ["HSTART"] = sl.HSTART, ["HEND"] = sl.HEND,
			["CAPACITY"] = r.CAPACITY_MAX, ["USED"] = S.Used(r, sl, day), ["ISPAST"] = S.SlotPast(sl, day) ? 1 : 0,
			["USERALREADYBOOKED"] = S.InSlot(r, sl, day).Any(b => IsOwner(b, c.Me)) ? 1 : 0, ["BTH_TEXT"] = r.BTH_TEXT ?? "",
		}));
	}
}
