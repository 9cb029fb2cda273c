// Stand-in for the One Booking web service ("/wsmobile/api/login" and "/wsmobile/api/mobile/v1/{service}")
// that the app reaches through Services/RestAPI.cs, DataStore.cs, Actions.cs and the Privacy page.
// Every answer is computed from the in-memory Store and the request, in the wire shapes that RestAPI reads.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace BookingServer;

public sealed partial class Server : IDisposable, IAsyncDisposable
{
	public WebApplication App { get; private set; }
	public Store Store { get; private set; }
	/// <summary>The address the server listens on, e.g. "http://127.0.0.1:5080" (the real port when started on port 0).</summary>
	public string Url { get; private set; }

	/// <summary>
	/// Builds the web application. Honours "--urls" (default http://127.0.0.1:5080) and "--seed &lt;file&gt;"
	/// (default seed.json beside the assembly). Each call loads the seed anew into a new Store.
	/// </summary>
	public static WebApplication Build(string[] args, string seedPath = null, bool log = true) => Create(args, seedPath, log).App;

	/// <summary>Starts a fresh server in-process (own Store loaded from the seed) and returns it; Dispose stops it.</summary>
	public static Server Start(string url = "http://127.0.0.1:0", string seedPath = null, bool log = false)
	{
		var s = Create(new[] { "--urls", url }, seedPath, log);
		s.App.StartAsync().GetAwaiter().GetResult();
		s.Url = s.App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
		return s;
	}

	static Server Create(string[] args, string seedPath, bool log)
	{
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
		if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
		builder.Logging.ClearProviders();
		if (log) builder.Logging.AddSimpleConsole(o => o.SingleLine = true).AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
		var s = new Server { Store = Store.Load(seedPath ?? builder.Configuration["seed"]) };
		var app = builder.Build();
		s.App = app;
		// "http://host:port/" as server name gives "//wsmobile/...": fold repeated slashes.
		app.Use((ctx, next) => { if (ctx.Request.Path.Value?.Contains("//") == true) ctx.Request.Path = Regex.Replace(ctx.Request.Path.Value, "/{2,}", "/"); return next(); });
		app.UseRouting();
		app.MapPost("/wsmobile/api/login", ctx => s.Handle(ctx, "login", log));
		app.MapPost("/wsmobile/api/mobile/v1/{service}", ctx => s.Handle(ctx, (string)ctx.Request.RouteValues["service"], log));
		if (log) app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("BookingServer listening on " + string.Join(", ", app.Urls) + "; seed users: " + string.Join(", ", s.Store.Data.Users.Select(u => u.USER + "/" + u.Password))));
		return s;
	}

	public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();
	public async ValueTask DisposeAsync() { try { await App.StopAsync(); } catch { } await App.DisposeAsync(); }

	// ------------------------------------------------------------------ dispatch

	class Call
	{
		public IFormCollection Form;
		public User Me;
		public Store S;
		public HttpContext Ctx;
		public string this[string k] => Form != null && Form.TryGetValue(k, out var v) ? v.ToString() : null;
	}

	static readonly HashSet<string> NoAuth = new(StringComparer.OrdinalIgnoreCase) { "login", "initialize", "getapiversion", "register" };

	async Task Handle(HttpContext ctx, string service, bool log)
	{
		var c = new Call { S = Store, Ctx = ctx, Form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null };
		IResult res;
		if (!Handlers.TryGetValue(service, out var h)) res = E1(404, "Servizio sconosciuto: " + service);
		else lock (Store.Lock)
		{
			if (!NoAuth.Contains(service))
			{
				var auth = ctx.Request.Headers.Authorization.ToString();
				var tok = auth.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : null;
				if (tok != null && Store.Tokens.TryGetValue(tok, out var ses) && ses.Expires > DateTime.Now) c.Me = ses.User;
			}
			if (!NoAuth.Contains(service) && c.Me == null) res = Results.Text("Unauthorized", statusCode: 401);
			else
			{
				try { res = h(c); }
				catch (Exception e) { res = E1(500, "Errore interno: " + e.Message); }
			}
		}
		await res.ExecuteAsync(ctx);
		if (log) Console.WriteLine($"{DateTime.Now:HH:mm:ss} POST {service} [{c.Me?.USER ?? c["username"] ?? "-"}] -> {ctx.Response.StatusCode}");
	}

	static readonly Dictionary<string, Func<Call, IResult>> Handlers = new(StringComparer.OrdinalIgnoreCase)
	{
		["login"] = Login, ["initialize"] = Initialize, ["getapiversion"] = Initialize, ["register"] = Register,
		["getprivacy"] = GetPrivacy, ["updateprivacy"] = UpdatePrivacy,
		["getprivatemeetings"] = GetPrivateMeetings, ["getmeetingdetails"] = GetMeetingDetails,
		["getmeetingattendies"] = c => L(Own(c)?.Attendees.Select(a => a.DeepClone()) ?? Enumerable.Empty<JsonNode>()),
		["getmeetingservices"] = c => L(Own(c)?.Services.Select(a => a.DeepClone()) ?? Enumerable.Empty<JsonNode>()),
		["getresourceagenda"] = GetResourceAgenda, ["calendarcheckin"] = CalendarCheckIn,
		["editbooking"] = EditBooking, ["calendarbooking2"] = CalendarBooking2, ["getpooltimeslots"] = GetPoolTimeSlots,
		["getresourcestype"] = c => L(c.S.Data.ResourceTypes.OrderBy(t => t.RESOURCES_ORDER).Select(t => new JsonObject
			{ ["RESOURCES_KIND"] = t.RESOURCES_KIND, ["ROOMTYPE"] = t.ROOMTYPE, ["RESOURCES_CLASS"] = t.RESOURCES_CLASS, ["RESOURCES_ORDER"] = t.RESOURCES_ORDER, ["ICON_KEY"] = t.ICON_KEY })),
		["getuserpreferredresources"] = GetPreferred, ["getbluetoothresources"] = GetBluetooth, ["getsitetree"] = GetSiteTree,
		["getuserresources"] = GetUserResources, ["getservicesfilter"] = GetServicesFilter, ["getresourcebyid"] = GetResourceById,
		["getimages"] = GetImages, ["getresourceimages"] = GetResourceImages,
		["getfeaturesservices"] = c => L(Catalogue(c, c.S.Res(c["resourceid"]), true)),
		["getresourceservices"] = c => L(Catalogue(c, c.S.Res(c["resourceid"]), false)),
		["getspbusercontacts"] = GetContacts,
		["getroomcontrollercmd"] = c => L((c.S.Res(c["resourceid"])?.Commands ?? new()).Select(m => new JsonObject { ["CMD_ID"] = m.CMD_ID, ["CMD_NAME"] = m.CMD_NAME })),
		["executedomoticacmd"] = ExecuteDomotica, ["getconferences"] = GetConferences, ["callconference"] = CallConference,
		["CheckProductLicense"] = c => G("Licenza non disponibile per il prodotto '" + c["productname"] + "'"),
	};

	// ------------------------------------------------------------------ reply shapes (as RestAPI's readers take them)

	static readonly JsonSerializerOptions Out = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static IResult Json(JsonNode n, int status = 200) => Results.Content(n.ToJsonString(Out), "application/json; charset=utf-8", Encoding.UTF8, status);
	/// <summary>L: [{"response":[...]}]</summary>
	static IResult L(IEnumerable<JsonNode> items) => Json(new JsonArray(new JsonObject { ["response"] = new JsonArray(items.ToArray()) }));
	/// <summary>S0: [{"response":[{...}]}]</summary>
	static IResult S0(JsonObject o) => L(new[] { o });
	/// <summary>S1: [{"response":{...}}]</summary>
	static IResult S1(JsonObject o, int status = 200) => Json(new JsonArray(new JsonObject { ["response"] = o }), status);
	/// <summary>E1: [{"error":{"response":"msg","error":"msg"}}] with a status other than 200 (never 401); the app shows
	/// response as the reason of a refused extend.</summary>
	static IResult E1(int status, string msg) => Json(new JsonArray(new JsonObject { ["error"] = new JsonObject { ["response"] = msg, ["error"] = msg } }), status);
	/// <summary>G: [{"response":"OK"}] or [{"response":"KO","error":"msg"}]</summary>
	static IResult G(string error = null) => Json(new JsonArray(error == null ? new JsonObject { ["response"] = "OK" } : new JsonObject { ["response"] = "KO", ["error"] = error }));
	/// <summary>The nested editbooking/calendarbooking2 success: [{"response":{"response":"OK","Start":..,"End":..}}]</summary>
	static IResult Done(Booking b) => S1(new JsonObject { ["response"] = "OK", ["Start"] = b?.Start.ToString(Store.DT), ["End"] = b?.End.ToString(Store.DT), ["UNIQUEID"] = b?.UNIQUEID, ["MASTER_UNIQUEID"] = b?.MASTER_UNIQUEID });

	static string F(DateTime d) => d.ToString(Store.DT, CultureInfo.InvariantCulture);
	static DateTime? P(string s, string fmt = Store.DT) => DateTime.TryParseExact(s?.Trim(), fmt, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
	static bool Eq(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
	static string Str(JsonNode n) => n is JsonValue v ? (v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString()) : null;
	static int Int(JsonNode n, int d = 0) => int.TryParse(Str(n), out var i) ? i : d;
	static string Img(Call c, string key) => key != null && c.S.Data.Images.TryGetValue(key, out var col) ? Store.Png(col) : "";

	// ------------------------------------------------------------------ session

	static IResult Login(Call c)
	{
		if (c["grant_type"] != "password") return Json(new JsonObject { ["error"] = "unsupported_grant_type" }, 400);
		var u = c.S.UserById(c["username"]?.Trim());
		if (u == null || u.Password != c["password"]) return Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "Nome utente o password non corretti" }, 400);
		var tok = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
		c.S.Tokens[tok] = new Session { User = u, Expires = DateTime.Now.AddDays(1) };
		u.NotifyToken = c["notifytoken"]; u.NotifyDevice = c["notifydevice"];
		var p = c.S.Data.Settings.parameters;
		return Json(new JsonObject
		{
			["access_token"] = tok, ["token_type"] = "bearer", ["expires_in"] = 86400,
			["USER"] = u.USER, ["EMAIL"] = u.EMAIL, ["RAG_SOC"] = u.RAG_SOC, ["COD_AZIENDA"] = c.S.Data.Company.COD_AZIENDA, ["DES_AZIENDA"] = c.S.Data.Company.DES_AZIENDA,
			["PROFILO"] = u.PROFILO, ["PRIVACY_FLG"] = u.PrivacyAccepted ? "0" : "1", ["CULTURECODE"] = u.CULTURECODE, ["TIMEZONE_NAME"] = u.TIMEZONE_NAME,
			["ORGANIZATION_UNIT"] = u.ORGANIZATION_UNIT, ["OPTIONS"] = new JsonObject { ["Beacon_UUID"] = Str(p?["beaconuuid"]) },
		});
	}

	/// <summary>initialize / getapiversion: the server's own settings; hasparameters is false when the app's Hash already matches them.</summary>
	static IResult Initialize(Call c)
	{
		var p = c.S.Data.Settings.parameters ?? new JsonObject();
		var keys = new[] { "spblogo", "usebeacons", "beaconuuid", "beaconfilter", "beaconmaxrssi", "beaconmaxblindtime", "pendingmeetingcolor", "refusedmeetingcolor", "emulatebeaconlist", "advancedparameters" };
		var mine = new Dictionary<string, string>();
		foreach (var k in keys)
		{
			var v = p[k] is JsonValue jv && jv.GetValueKind() is JsonValueKind.True or JsonValueKind.False ? (jv.GetValue<bool>() ? "True" : "False") : Str(p[k]);
			mine[k] = k.EndsWith("color") || k is "beaconuuid" or "advancedparameters" ? v?.ToLowerInvariant() : v;
		}
		var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(mine, Out)))).ToLowerInvariant();
		bool same = c["Hash"] == hash;
		return S1(new JsonObject { ["apiversion"] = c.S.Data.Settings.apiversion, ["hasparameters"] = !same, ["parameters"] = same ? null : p.DeepClone() });
	}

	static IResult Register(Call c)
	{
		string name = c["name"]?.Trim(), mail = c["mail"]?.Trim();
		if (string.IsNullOrEmpty(name) || mail == null || !Regex.IsMatch(mail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return G("Nome ed e-mail valida obbligatori");
		if (c.S.UserById(mail) != null || c.S.Data.Users.Any(u => Eq(u.EMAIL, mail))) return G("Utente già registrato");
		if (c.S.Registrations.Any(r => Eq(r.mail, mail))) return G("Richiesta già inviata per " + mail);
		c.S.Registrations.Add((name, mail, c["company"], DateTime.Now));
		return G();
	}

	static IResult GetPrivacy(Call c)
	{
		if (!c.S.Data.Settings.Documents.TryGetValue(c["dockey"] ?? "", out var html)) return Results.Text("Documento non trovato", statusCode: 404);
		var note = c.Me.PrivacyAccepted ? $"<p><i>Accettata da {c.Me.RAG_SOC} il {c.Me.PrivacyAcceptedAt}</i></p>" : "<p><i>Non ancora accettata.</i></p>";
		return Results.Content(html.Contains("</body>") ? html.Replace("</body>", note + "</body>") : html + note, "text/html; charset=utf-8", Encoding.UTF8);
	}

	static IResult UpdatePrivacy(Call c)
	{
		if (!c.Me.PrivacyAccepted) { c.Me.PrivacyAccepted = true; c.Me.PrivacyAcceptedAt = DateTime.Now.ToString("dd/MM/yyyy HH:mm"); }
		return G();
	}
}
