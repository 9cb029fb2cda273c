/*
 * Sends every server request as a POST through one shared HttpClient and turns the replies into
 * typed values. RestCallAsync builds the endpoint from server, controller and service, and waits
 * for connectivity. It shows the busy indicator while RestCallInternal posts, and on an
 * Unauthorized answer it signs the user in again, silently or through a modal login page, before
 * resending once. RestCallInternal adds or removes the shared Authorization header by call type
 * and chooses form or JSON encoding. The Deserialize helpers pick a named token from the first
 * element of a JSON array reply, while ConnectAsync and LoginAsync store server parameters and the
 * user's profile in App.Current.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using BriroVan.Interfaces;
using BriroVan.Models;
using BriroVan.Views;

namespace BriroVan.Services
{
    public static class RestAPI
    {
        /// <summary>
        /// One instance serves all requests, and RestCallInternal changes its default headers per
        /// call, so the Authorization header is state shared by every call in flight.
        /// </summary>
        static readonly HttpClient client;

        /// <summary>
        /// Runs on first use of RestAPI and reads App.Current.Version, so the application object
        /// must exist by then; the appversion header then goes with every request.
        /// </summary>
        static RestAPI()
        {
            client = new HttpClient(new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
            });

            client.DefaultRequestHeaders.Add("appversion", App.Current.Version);
        }

        /// <summary>
        /// Targets the configured server under the "mobile/" controller with no call type, so the
        /// request carries a bearer token and its URI includes "v1/".
        /// </summary>
        public static async Task<RestAPIResult> RestCallAsync(Page callingPage, string servizio, object data)
        {
            return await RestCallAsync(callingPage, App.Current.WebServer, "mobile/", servizio, null, data);
        }

        public static async Task<RestAPIResult> RestCallAsync(Page callingPage, string url, string controller, string servizio, object data)
        {
            return await RestCallAsync(callingPage, url, controller, servizio, null, data);
        }

        /// <summary>
        /// With type "LOGIN" the URI is the server's API root plus the service. Any other type,
        /// null included, inserts the controller and "v1/", so controller "mobile/" and service
        /// "initialize" end in "/wsmobile/api/mobile/v1/initialize".
        /// </summary>
        public static async Task<RestAPIResult> RestCallAsync(Page callingPage, string url, string controller, string servizio, string type, object data)
        {
            RestAPIResult result;

            // Loops while the device reports no network. Each Retry re-checks, while Close or a
            // null page returns a NotFound result with a null Value without contacting the server.
            while (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (callingPage == null || !await callingPage.DisplayAlert("Attenzione", "Connettività o accesso internet assenti: verificare le impostazioni di sistema", "Riprova", "Chiudi"))
                    return new RestAPIResult { Status = HttpStatusCode.NotFound, Value = null };
            }

            if (url.ToLower().Contains("http"))
                url += "/wsmobile/api/";
            else
                url = "https://" + url + "/wsmobile/api/";

            if (!url.EndsWith("/")) url += "/";

            string uri = "";

            if (type == "LOGIN")
                uri = url + servizio;
            else
                uri = url + controller + "v1/" + servizio;

            // After a call rejected as Unauthorized the user signs in again and the request is sent
            // once more; a second Unauthorized answer is returned to the caller.
            bool retried = false;
            while (true)
            {
                // The busy indicator is driven only for calls made from a page, and the finally
                // clears it even when RestCallInternal rethrows.
                if (callingPage != null)
                    UniPage.SetWait(true);

                try
                {
                    result = await RestCallInternal(uri, type, data);
                }
                finally
                {
                    if (callingPage != null)
                        UniPage.SetWait(false);
                }

                // Leaves on any status other than Unauthorized, on login calls, or after the
                // single retry. Login calls never enter the re-login path, so the LoginAsync call
                // below cannot recurse back here.
                if (result.Status != HttpStatusCode.Unauthorized || type == "LOGIN" || retried)
                    break;
                retried = true;

                new Login(false);

                // With remembered credentials a silent login is tried first, and on success the
                // request is resent; on failure the code falls through to the interactive login
                // page.
                if (App.Current.RememberLogin)
                    if (await LoginAsync(callingPage, App.Current.User, App.Current.Password, true, App.Current.NotifyToken))
                        continue;

                using EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

                // Signals when any modal page is popped, which is taken as the end of the login
                // page.
                EventHandler<ModalPoppedEventArgs> modalpopped = (s, e) =>
                {
                    waitHandle.Set();
                };

                // Subscribing before the push means a quick pop cannot be missed; the finally
                // unsubscribes so handlers do not pile up on the app across calls.
                App.Current.ModalPopped += modalpopped;
                try
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new Login(true));

                    // The blocking wait runs on a pool thread so the UI thread stays free to run
                    // the login page. After it returns, the loop resends whether or not login
                    // succeeded, and a second Unauthorized is returned because retried is set.
                    await Task.Run(() => waitHandle.WaitOne());
                }
                finally
                {
                    App.Current.ModalPopped -= modalpopped;
                }
            }

            return result;
        }
        static async Task<RestAPIResult> RestCallInternal(string url, string type, object data)
        {
            // LOGIN, LOGAPP and INIT calls go without a bearer token, so any existing header is
            // removed. Other calls add one from the current profile only when none is present,
            // leaving an existing header unchanged.
            bool hasauth = client.DefaultRequestHeaders.Contains("Authorization");

            if (type != "LOGIN" && type != "LOGAPP" && type != "INIT")
            {
                if (!hasauth)
                    client.DefaultRequestHeaders.Add("Authorization", "bearer " + App.Current.UserProfile.access_token);
            }
            else
            {
                if (hasauth)
                    client.DefaultRequestHeaders.Remove("Authorization");
            }

            try
            {
                HttpContent content;

                // Null-valued entries are removed from the caller's own dictionary before form
                // encoding; the keys are copied to a list first because removing while enumerating
                // the dictionary would throw.
                if (data is Dictionary<string, string> mydata)
                {
                    foreach (var key in mydata.Where(kv => kv.Value == null).Select(kv => kv.Key).ToList())
                        mydata.Remove(key);

                    content = new FormUrlEncodedContent(mydata);
                }
                else
                {
                    // Every other payload is sent as JSON, so a null payload serializes to the
                    // literal null.
                    content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                }

                // Error statuses come back as results with their body rather than as exceptions;
                // only transport or read failures reach the catch, which writes to the console and
                // rethrows to the caller.
                HttpResponseMessage response = await client.PostAsync(url, content);

                return new RestAPIResult()
                {
                    Status = response.StatusCode,
                    Value = await response.Content.ReadAsStringAsync()
                };
            }
            catch (Exception e)
            {
                System.Console.Write("RestAPI exception:" + e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns the reply's "response" token as T. A reply without that token yields a new T
        /// through Deserialize's fallbacks, while exceptions from the call itself still propagate.
        /// </summary>
        public static async Task<T> RestCallAsyncValue<T>(Page callingPage, string servizio, object data) where T : new()
        {
            return await RestCallAsyncValue<T>(callingPage, App.Current.WebServer, "mobile/", servizio, null, data);
        }

        public static async Task<T> RestCallAsyncValue<T>(Page callingPage, string url, string controller, string servizio, string type, object data) where T : new()
        {
            var result = await RestCallAsync(callingPage, url, controller, servizio, type, data);
            return DeserializeResponse<T>(result);
        }

        /// <summary>
        /// Expects the body to be a JSON array and reads its first element. Unless IsSingleValue is
        /// set or T implements the non-generic ICollection, "[0]" is appended: with T = BookingItem
        /// and parameter "response" the token is response[0], while a List of them takes the whole
        /// response array. A missing token gives new T(), or default when NullIfNotFound is set. An
        /// empty array or a body that is not a JSON array throws inside the try and is logged,
        /// which also gives new T().
        /// </summary>
        public static T Deserialize<T>(RestAPIResult apiresult, string parameter, bool IsSingleValue = false, bool NullIfNotFound = false) where T : new()
        {
            try
            {
                var at = JArray.Parse(apiresult.Value);
                var jt = at[0]?.SelectToken(parameter + ((IsSingleValue || typeof(T).GetInterface("ICollection") != null) ? "" : "[0]"));

                if (jt != null)
                    return jt.ToObject<T>();
                else if (NullIfNotFound)
                    return default(T);
                else
                    return new T();
            }
            catch (Exception e)
            {
                Helpers.LogApp.CallwsLog(e, "Deserialize");
                return new T();
            }
        }

        public static T DeserializeResponse<T>(RestAPIResult apiresult, bool IsSingleValue = false) where T : new()
        {
            return Deserialize<T>(apiresult, "response", IsSingleValue);
        }

        public static T DeserializeError<T>(RestAPIResult apiresult, bool IsSingleValue = false) where T : new()
        {
            return Deserialize<T>(apiresult, "error", IsSingleValue);
        }

        public static T DeserializeResult<T>(RestAPIResult apiresult, bool IsSingleValue = false) where T : new()
        {
            // Reads "response" on OK and "error" on any other status, and always takes the token
            // as it is, without "[0]".
            return Deserialize<T>(apiresult, apiresult.Status == HttpStatusCode.OK ? "response" : "error", true);
        }

        /// <summary>
        /// There is no try here, so an empty, malformed or non-array body throws to the caller.
        /// </summary>
        public static GeneralResponse DeserializeGeneral(RestAPIResult apiresult)
        {
            var at = JArray.Parse(apiresult.Value);
            return at[0].ToObject<GeneralResponse>();
        }

        public static async Task<bool> ConnectAsync(Page callingPage, string webServer)
        {
            try
            {
                // These current settings are never sent themselves; only a hash of their JSON and
                // a count mask go to the server. The color entries drop the alpha pair from
                // ToHex's #AARRGGBB form and are lower-cased to #rrggbb, and advancedparameters is
                // written in hexadecimal and read back below with base 16.
                var Props = new Dictionary<string, string>
                {
                    { "spblogo",App.Current.HttpPribenixLogo },
                    { "usebeacons",App.Current.UseBeacons.ToString() },
                    { "beaconuuid",App.Current.Beacon_UUID.ToString() },
                    { "beaconfilter",App.Current.Beacon_Filter },
                    { "beaconmaxrssi",App.Current.Beacon_MaxRssi.ToString() },
                    { "beaconmaxblindtime",App.Current.Beacon_MaxBlindTime.ToString() },
                    { "pendingmeetingcolor",(App.Current.PendigMeetingColor).ToHex().Remove(1, 2).ToLower()},
                    { "refusedmeetingcolor",(App.Current.RefusedMeetingColor).ToHex().Remove(1, 2).ToLower()},
                    { "emulatebeaconlist",App.Current.EmulateBeaconList },
                    { "advancedparameters",Convert.ToString(App.Current.AdvancedParameters,16) },
                };

                var PropsValues = JsonConvert.SerializeObject(Props);

                // Props is 2 to the power of the entry count minus 1, one bit per entry, so the 10
                // entries give 1023. The INIT type sends the request without a bearer token.
                var apires = await RestCallAsync(callingPage, webServer, "mobile/", "initialize", "INIT", new Dictionary<string, string>
                {
                    { "Hash", Utility.GetHash(PropsValues)},
                    { "Props", (Math.Pow(2, Props.Count) - 1).ToString()}
                });
                // A NotFound answer falls back to getapiversion with no body. The offline branch
                // of RestCallAsync also reports NotFound, so closing the connectivity prompt leads
                // here and prompts again.
                if (apires.Status == HttpStatusCode.NotFound)
                    apires = await RestCallAsync(callingPage, webServer, "mobile/", "getapiversion", "INIT", null);

                // callingPage is dereferenced here and in the catch, so this method needs a
                // non-null page.
                if (apires.Status != HttpStatusCode.OK)
                {
                    await callingPage.DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("WEBSERVER_ALERT_CONNECTION_ERROR"), "OK");

                    return false;
                }

                // The server is recorded only after a successful answer, so a failed attempt keeps
                // the previous one.
                App.Current.WebServer = webServer;

                var wsi = DeserializeResponse<WebServerItem>(apires, true);
                App.Current.WebApiVersion = wsi.apiversion;

                // Each parameter overwrites the local setting only when the server sent it, and a
                // beaconuuid that does not parse as a Guid is ignored. The settings are saved
                // once, after all of them are applied.
                if (wsi.hasparameters)
                {
                    if (wsi.parameters.spblogo != null)
                        App.Current.HttpPribenixLogo = wsi.parameters.spblogo;
                    if (wsi.parameters.usebeacons.HasValue)
                        App.Current.UseBeacons = wsi.parameters.usebeacons.Value;
                    if (wsi.parameters.emulatebeaconlist != null)
                        App.Current.EmulateBeaconList = wsi.parameters.emulatebeaconlist;

                    if (wsi.parameters.beaconuuid != null && Guid.TryParse(wsi.parameters.beaconuuid, out Guid result))
                        App.Current.Beacon_UUID = result;
                    if (wsi.parameters.beaconfilter != null)
                        App.Current.Beacon_Filter = wsi.parameters.beaconfilter;
                    if (wsi.parameters.beaconmaxrssi.HasValue)
                        App.Current.Beacon_MaxRssi = wsi.parameters.beaconmaxrssi.Value;
                    if (wsi.parameters.beaconmaxblindtime.HasValue)
                        App.Current.Beacon_MaxBlindTime = wsi.parameters.beaconmaxblindtime.Value;
                    if (wsi.parameters.css != null)
                        App.Current.Css = wsi.parameters.css;
                    if (wsi.parameters.pendingmeetingcolor != null)
                        App.Current.PendigMeetingColor = Color.FromHex(wsi.parameters.pendingmeetingcolor);
                    if (wsi.parameters.refusedmeetingcolor != null)
                        App.Current.RefusedMeetingColor = Color.FromHex(wsi.parameters.refusedmeetingcolor);
                    if (wsi.parameters.advancedparameters != null)
                        App.Current.AdvancedParameters = Convert.ToInt64(wsi.parameters.advancedparameters, 16);

                    await App.Current.SavePropertiesAsync();
                }
                return true;
            }
            catch (Exception ex)
            {
                await callingPage.DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                return false;
            }
        }

        public static async Task<bool> LoginAsync(Page callingPage, string User, string Password, bool RememberLogin, string NotifyToken)
        {
            try
            {
                // Form-encoded password grant; a null notify token is sent as an empty string, and
                // the runtime platform name goes in notifydevice.
                var data = new Dictionary<string, string> { { "grant_type", "password" }, { "username", User }, { "password", Password }, { "notifytoken", NotifyToken ?? "" }, { "notifydevice", Device.RuntimePlatform } };
                // Uses type LOGIN, so no bearer header is sent, and an Unauthorized reply returns
                // false here instead of opening the login page.
                var apires = await RestCallAsync(callingPage, App.Current.WebServer, "", "login", "LOGIN", data);

                if (apires.Status != HttpStatusCode.OK)
                {
                    App.Current.LoggedIn = false;
                    return false;
                }

                // The login reply is parsed as a single object, not the array envelope the
                // Deserialize helpers expect.
                LoginItem lr = JsonConvert.DeserializeObject<LoginItem>(apires.Value);

                // An empty token counts as a failed login even with an OK status.
                if (lr.access_token == "")
                {
                    App.Current.LoggedIn = false;
                    return false;
                }

                // Only these fields are copied from the reply into the new profile, which replaces
                // the previous one; RestCallInternal reads access_token from it for later bearer
                // headers.
                App.Current.UserProfile = new LoginItem
                {
                    access_token = lr.access_token,
                    token_type = lr.token_type,
                    expires_in = lr.expires_in,
                    USER = lr.USER,
                    EMAIL = lr.EMAIL,
                    RAG_SOC = lr.RAG_SOC,
                    COD_AZIENDA = lr.COD_AZIENDA,
                    DES_AZIENDA = lr.DES_AZIENDA,
                    PROFILO = lr.PROFILO,
                    PRIVACY_FLG = lr.PRIVACY_FLG,
                    CULTURECODE = lr.CULTURECODE,
                    TIMEZONE_NAME = lr.TIMEZONE_NAME,
                    ORGANIZATION_UNIT = lr.ORGANIZATION_UNIT
                };

                App.Current.User = User;
                App.Current.Password = Password;

                // Remembered credentials are stored encrypted; otherwise the stored values are
                // blanked. In both cases App.Current keeps the plain values in memory from the
                // lines above.
                if (RememberLogin)
                {
                    App.Current.Properties["user"] = Helpers.Encription.Encrypt(User);
                    App.Current.Properties["password"] = Helpers.Encription.Encrypt(Password);
                }
                else
                {
                    App.Current.Properties["user"] = "";
                    App.Current.Properties["password"] = "";
                }

                App.Current.RememberLogin = RememberLogin;

                // Properties are saved before LoggedIn is set, so LoggedIn becomes true only after
                // the credentials and the remember flag are persisted.
                await App.Current.SavePropertiesAsync();

                App.Current.LoggedIn = true;

                return true;
            }
            catch (WebException)
            {
                // A WebException fails quietly with no alert or log; any other exception shows a
                // generic alert when a page is given and is logged.
                return false;
            }
            catch (Exception e)
            {
                if (callingPage != null)
                    await callingPage.DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");

                Helpers.LogApp.CallwsLog(e,"Access");

                return false;
            }
        }
    }
}
