// Stand-in for the One Booking web service: the resource services (types, suggestions, beacons, site tree,
// search, filters, images, services, contacts, room controller, conference).
using System.Text.Json.Nodes;

namespace BookingServer;

public sealed partial class Server
{
	/// <summary>ResourceItemList (suggestions, beacons). DESCRIPTION carries the kind: the app passes it on as the kind.</summary>
	static JsonNode ItemJson(Call c, Resource r) => new JsonObject
	{
		["RESOURCEID"] = r.RESOURCEID, ["COMPANYID"] = c.S.Data.Company.COD_AZIENDA, ["NODE_ID"] = r.NODE_ID, ["RESOURCENAME"] = r.RESOURCENAME, ["ROOMTYPE"] = r.ROOMTYPE,
		["RESOURCE_LOCATION"] = c.S.Location(r), ["DESCRIPTION"] = r.RESOURCE_KIND, ["RESOURCES_CLASS"] = r.RESOURCE_CLASS, ["CAPACITY_MAX"] = r.CAPACITY_MAX.ToString(),
		["RESOURCE_KIND"] = r.RESOURCE_KIND, ["RESOURCE_KIND_DES"] = r.RESOURCE_KIND_DES, ["BTH_TEXT"] = r.BTH_TEXT ?? "", ["ICON_KEY"] = r.ICON_KEY,
	};

	/// <summary>ResourceFindItem with OVERLAP "x" when busy over [s,e) (pool: every slot of the day full or past).</summary>
	static JsonObject FindJson(Call c, Resource r, DateTime s, DateTime e, bool busy) => new JsonObject
	{
		["RESOURCEID"] = r.RESOURCEID, ["COMPANYID"] = c.S.Data.Company.COD_AZIENDA, ["RESOURCENAME"] = r.RESOURCENAME, ["OULOCATION"] = c.S.Location(r),
		["RESOURCE_KIND"] = r.RESOURCE_KIND, ["CAPACITY_MAX"] = r.CAPACITY_MAX.ToString(), ["IMAGE_KEY"] = r.IMAGE_KEY, ["MAP_KEY"] = r.MAP_KEY,
		["OVERLAP"] = busy ? "x" : "", ["IsEnabled_BOOK"] = !busy, ["NODE_ID"] = r.NODE_ID, ["ROOMTYPE"] = r.ROOMTYPE, ["RESOURCE_CLASS"] = r.RESOURCE_CLASS,
		["ICON_KEY"] = r.ICON_KEY, ["MAX_BOOKING_DATE"] = F(c.S.MaxDate(r)),
	};

	static bool Busy(Store S, Resource r, DateTime s, DateTime e) =>
		r.IsPool ? r.Slots.All(sl => S.SlotPast(sl, s) || S.SlotFull(r, sl, s)) : S.RoomBusy(r, s, e);

	static IResult GetPreferred(Call c)
	{
		// The user's favourites, then the resources they booked most recently.
		var ids = c.Me.Favorites.Concat(c.S.Bookings.Where(b => IsOwner(b, c.Me)).OrderByDescending(b => b.Start).Select(b => b.RESOURCEID)).Distinct().Take(6);
		return L(ids.Select(c.S.Res).Where(r => r != null).Select(r => ItemJson(c, r)));
	}

	static IResult GetBluetooth(Call c)
	{
		var names = (c["bth_text"] ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		return L(c.S.Data.Resources.Where(r => (r.BTH_TEXT ?? "").Split(';', StringSplitOptions.TrimEntries).Any(t => names.Any(n => Eq(n, t)))).Select(r => ItemJson(c, r)));
	}

	static bool Matches(Resource r, string kind, string roomtype, string cls) =>
		(string.IsNullOrWhiteSpace(kind) || Eq(r.RESOURCE_KIND, kind)) && (string.IsNullOrWhiteSpace(roomtype) || Eq(r.ROOMTYPE, roomtype)) && (string.IsNullOrWhiteSpace(cls) || Eq(r.RESOURCE_CLASS, cls));

	static IResult GetSiteTree(Call c)
	{
		var rs = c.S.Data.Resources.Where(r => Matches(r, c["resourcetype"], c["roomtype"], null)).ToList();
		JsonNode Node(Site s) => rs.Any(r => c.S.InSites(r, new[] { s.NODE_ID }))
			? new JsonObject { ["NODE_ID"] = s.NODE_ID, ["NODE_DES"] = s.NODE_DES, ["ChildLocations"] = new JsonArray(s.ChildLocations.Select(Node).Where(n => n != null).ToArray()) }
			: null;
		return L(c.S.Data.Sites.Select(Node).Where(n => n != null));
	}

	/// <summary>The search: kind, room type, class, fixed resource, locations (and below), capacity, every asked service, free over [start,end).</summary>
	static IResult GetUserResources(Call c)
	{
		var S = c.S;
		var s = P(c["start"], "yyyyMMdd HH:mm") ?? Store.Now;
		var e = P(c["end"], "yyyyMMdd HH:mm") ?? s.AddMinutes(30);
		if (e <= s) e = s.AddMinutes(30);
		var locs = (c["locations"] ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		var svcs = (c["services"] ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		var cap = int.TryParse(c["capacity"]?.Trim(), out var cp) ? cp : 0;
		var fixedId = c["resourceid"];
		var res = new List<JsonNode>();
		foreach (var r in S.Data.Resources)
		{
			if (!string.IsNullOrEmpty(fixedId) ? r.RESOURCEID != fixedId : !Matches(r, c["resource_kind"], c["roomtype"], c["resource_class"])) continue;
			if (locs.Length > 0 && !S.InSites(r, locs)) continue;
			if (r.CAPACITY_MAX < cap) continue;
			if (svcs.Any(x => !r.Features.Contains(x) && !r.Services.Contains(x))) continue;
			var busy = Busy(S, r, s, e);
			// A general search for free rooms leaves out busy rooms; a fixed resource or a pool is listed and marked.
			if (busy && c["flgavailable"] == "1" && string.IsNullOrEmpty(fixedId) && !r.IsPool) continue;
			res.Add(FindJson(c, r, s, e, busy));
		}
		return L(res);
	}

	static IResult GetServicesFilter(Call c)
	{
		var locs = (c["location"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		var cap = int.TryParse(c["capacity"]?.Trim(), out var cp) ? cp : 0;
		var rs = c.S.Data.Resources.Where(r => Matches(r, c["resource_kind"], c["resource_type"], c["resource_class"]) && (locs.Length == 0 || c.S.InSites(r, locs)) && r.CAPACITY_MAX >= cap).ToList();
		var ids = rs.SelectMany(r => r.Features.Concat(r.Services)).ToHashSet();
		return L(c.S.Data.Services.Where(x => ids.Contains(x.SERVICES_ID)).OrderByDescending(x => x.SERVICES_TYPE == "S").ThenBy(x => x.SERVICES_DESC).Select(x => ServiceJson(x, null)));
	}

	static IResult GetResourceById(Call c)
	{
		var r = c.S.Res(c["resourceid"]) ?? c.S.Res(c["poolid"]);
		if (r == null) return L(Array.Empty<JsonNode>());
		var s = Store.Now;
		return L(new[] { FindJson(c, r, s, s.AddMinutes(30), Busy(c.S, r, s, s.AddMinutes(30))) });
	}

	static IResult GetImages(Call c)
	{
		if (!string.IsNullOrEmpty(c["companyid"]) && !Eq(c["companyid"], c.S.Data.Company.COD_AZIENDA)) return E1(404, "Azienda sconosciuta");
		var img = Img(c, c["imagekey"]);
		if (c["target"] == "ICON" && img == "") return E1(404, "Immagine non trovata: " + c["imagekey"]);
		return S0(new JsonObject { ["IMGRESOURCE"] = img, ["MAPRESOURCE"] = Img(c, c["mapkey"]) });
	}

	static IResult GetResourceImages(Call c)
	{
		var r = c.S.Res(c["resourceid"]);
		return r == null ? E1(404, "Risorsa inesistente") : S0(new JsonObject { ["IMGRESOURCE"] = Img(c, r.IMAGE_KEY), ["MAPRESOURCE"] = Img(c, r.MAP_KEY) });
	}

	static JsonObject ServiceJson(Svc x, Resource r) => new JsonObject
	{
		["RESOURCEID"] = r?.RESOURCEID, ["SERVICES_ID"] = x.SERVICES_ID, ["SERVICES_QUANTITY"] = "1", ["REQUIRED_QUANTITY"] = x.REQUIRED_QUANTITY, ["VISIBLE_QUANTITY"] = false,
		["SERVICES_NOTE"] = "", ["SERVICES_DESC"] = x.SERVICES_DESC, ["SERVICE_ICON"] = x.ICON == null ? "" : Store.Png(x.ICON, 24, 24), ["SERVICES_TYPE"] = x.SERVICES_TYPE,
	};

	/// <summary>A resource's features and services (all = true), or only its bookable services.</summary>
	static IEnumerable<JsonNode> Catalogue(Call c, Resource r, bool all) => r == null ? Enumerable.Empty<JsonNode>() :
		c.S.Data.Services.Where(x => r.Services.Contains(x.SERVICES_ID) || all && r.Features.Contains(x.SERVICES_ID)).Select(x => ServiceJson(x, r));

	static IResult GetContacts(Call c)
	{
		var q = (c["searchstring"] ?? "").Trim();
		if (q.Length < 3) return L(Array.Empty<JsonNode>());
		var people = c.S.Data.Contacts.Concat(c.S.Data.Users.Where(u => u != c.Me).Select(u => new Contact { CONTATCSID = u.USER, FULLNAME = u.RAG_SOC, EMAILS = u.EMAIL, ORIGIN = "USER" }));
		return L(people.Where(p => (p.FULLNAME ?? "").Contains(q, StringComparison.OrdinalIgnoreCase) || (p.EMAILS ?? "").Contains(q, StringComparison.OrdinalIgnoreCase))
			.OrderBy(p => p.FULLNAME).Select(p => (JsonNode)new JsonObject
			{ ["OWNERID"] = c.Me.USER, ["CONTATCSID"] = p.CONTATCSID, ["FULLNAME"] = p.FULLNAME, ["EMAILS"] = p.EMAILS, ["SIPADDRESS"] = p.SIPADDRESS, ["ORIGIN"] = p.ORIGIN ?? "RUBRICA" }));
	}

	static IResult ExecuteDomotica(Call c)
	{
		var r = c.S.Res(c["resourceid"]);
		var cmd = r?.Commands.FirstOrDefault(x => x.CMD_ID == c["command_id"]);
		if (cmd == null) return G("Comando non disponibile per questa risorsa");
		if (!c.S.Bookings.Any(b => b.RESOURCEID == r.RESOURCEID && Attends(b, c.Me) && c.S.Current(b))) return G("Nessuna prenotazione in corso in " + r.RESOURCENAME);
		c.S.Log.Add($"{DateTime.Now:s} {c.Me.USER} {r.RESOURCEID} {cmd.CMD_ID}");
		return G();
	}

	static IResult GetConferences(Call c)
	{
		var b = Own(c);
		if (b == null) return L(Array.Empty<JsonNode>());
		return L(c.S.Data.Resources.Where(r => r.RESOURCEID != b.RESOURCEID).SelectMany(r => r.Endpoints.Select(ep => (JsonNode)new JsonObject
		{ ["RESOURCEID"] = r.RESOURCEID, ["UNIQUEID"] = b.UNIQUEID, ["ENDPOINT_IPORSIPADDRESS"] = ep, ["RESOURCENAME"] = r.RESOURCENAME, ["RESOURCE_LOCATION"] = c.S.Location(r) })));
	}

	static IResult CallConference(Call c)
	{
		var b = Own(c); var to = c.S.Res(c["resourceid"]);
		if (b == null) return G("Prenotazione inesistente");
		if (to == null || to.Endpoints.Count == 0) return G("La risorsa chiamata non ha endpoint di conferenza");
		if (c.S.Res(b.RESOURCEID).Endpoints.Count == 0) return G("La sala prenotata non è attrezzata per la conferenza");
		if (!Attends(b, c.Me) || !c.S.Current(b)) return G("Nessuna prenotazione in corso");
		c.S.Log.Add($"{DateTime.Now:s} {c.Me.USER} call {b.RESOURCEID} -> {to.RESOURCEID} {to.Endpoints[0]}");
		return G();
	}
}
