/*
 * Drives the emulated phone app end to end through connecting to a server, signing in, remembered
 * credentials, token renewal, registration requests, privacy acceptance and the settings page. The
 * assertions check the rendered screen text, the app's settings and the test server's Store. Most
 * tests begin with Connected, then steer the phone with Tap, Type and Do console commands
 * inherited from PhoneTest. The last two tests call RestAPI directly: one feeds canned replies to
 * its deserializers, and the other switches the Connectivity stub offline and restores it in a
 * finally so later tests keep the network.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BriroVan.Helpers;
using BriroVan.Models;
using BriroVan.Services;
using Xamarin.Essentials;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>Connecting, signing in and the settings (issue 7: J1–J8, J37–J40), then the rules they rest on.</summary>
    public class AccessTests : PhoneTest
    {
        /// <summary>
        /// Re-read on every access, so it always gives whichever app is current at that moment,
        /// including after Restart.
        /// </summary>
        static App App => BriroVan.App.Current;

        /// <summary>
        /// Starts the app and connects it to the test server, returning what ConnectToServer
        /// returns; every caller here discards that value.
        /// </summary>
        protected string Connected()
        {
            StartApp();
            return ConnectToServer();
        }

        [Fact]
        public void J1_StartConnectsToTheStoredServerAndAFailureAlerts()
        {
            StartApp();
            // Startup still lands on the login page even though the first connection fails.
            Assert.Contains("== [Login] ==", Screen);
            Assert.Contains("Alert", Screen);   // the built-in server name does not answer
            // A restart after one successful connection shows no alert and shows the registration
            // link, so the working address was kept.
            ConnectToServer();
            Restart();
            Assert.DoesNotContain("Alert", Screen);
            Assert.Contains("Clicca qui per chiedere la registrazione", Screen);
        }

        [Fact]
        public void J2_FiveTapsOnTheLogoClearTheSettingsAndChangeTheServer()
        {
            Connected();
            // Five logo taps leave only the server key in Properties and open the server page.
            Tap("logo.png", 5);
            Assert.Contains("[WebServer]", Screen);
            Assert.Equal(new[] { "server" }, App.Properties.Keys);
            // Connecting before an address is typed raises an alert, which must be answered before
            // the field can be filled.
            Tap("Connetti");
            Assert.Contains("Inserire l'indirizzo del server.", Screen);
            Do("answer OK");
            Type("Indirizzo del server", Server.Url);
            Tap("Connetti");
            Assert.Contains("[Login]", Screen);
            Assert.Contains("Clicca qui per chiedere la registrazione", Screen);
            // A successful connect stores the address and also sets AdvancedParameters to 2 and
            // turns UseBeacons on.
            Assert.Equal(Server.Url, App.WebServer);
            Assert.Equal(2, App.AdvancedParameters);
            Assert.True(App.UseBeacons);
        }

        [Fact]
        public void J3_LogInChecksTheEMailMarksAWrongPasswordThenOpensTheTabs()
        {
            Connected();
            // The incomplete address is flagged as soon as it is typed, before any sign-in is
            // attempted.
            Type("Inserisci la tua e-mail", "mario.rossi@acme");
            Assert.Contains("L'indirizzo e-mail non è valido", Screen);
            SignIn(Mario, "sbagliata");
            Assert.Contains("La Password inserita non è corretta", Screen);
            // SignIn with no arguments must succeed where the wrong password failed.
            SignIn();
            Assert.Contains("Tabs:  [1] *La mia agenda*  [2] Prenotazioni  [3] Impostazioni", Screen);
        }

        [Fact]
        public void J4_RememberMeSignsInAtTheNextStartOnlyWhenOn()
        {
            Connected();
            SignIn();
            // Without remember me the stored user is blank, so the restart returns to the login
            // page.
            Assert.Equal("", App.Properties["user"]);
            Restart();
            Assert.Contains("[Login]", Screen);
            SignIn(remember: true);
            // With remember me on, the stored user differs from the plain address, while the
            // stored password decrypts back to the plain one; the next restart then signs in
            // unattended.
            Assert.NotEqual(Mario, App.Properties["user"]);
            Assert.Equal(MarioPassword, ((string)App.Properties["password"]).Decrypt());
            Restart();
            Assert.Contains("La mia agenda", Screen);
            Assert.Equal(Mario, App.UserProfile.USER);
        }

        [Fact]
        public void J5_ARejectedTokenSignsInAgainAndRepeatsTheCall()
        {
            Connected();
            SignIn(remember: true);
            // Clearing the server's tokens makes the next call be rejected; with remembered
            // credentials the refresh signs in again on its own and ends with exactly one token.
            Server.Store.Tokens.Clear();
            Do($"refresh {N("ListView")}");
            Assert.Contains("La mia agenda", Screen);
            Assert.Single(Server.Store.Tokens);

            // With remember me off, the same rejection instead raises a modal login page.
            App.RememberLogin = false;
            Server.Store.Tokens.Clear();
            Do($"refresh {N("ListView")}");
            Assert.Contains("[Login] (modal)", Screen);
            Type("Inserisci la tua e-mail", Mario);
            Do("back");
            Assert.Contains(Mario, Screen);   // the back key leaves the login page as it is
            // Signing in on the modal page closes it, and the interrupted call is repeated, again
            // leaving exactly one token.
            SignIn();
            Assert.Contains("La mia agenda", Screen);
            Assert.DoesNotContain("(modal)", Screen);
            Assert.Single(Server.Store.Tokens);
        }

        [Fact]
        public void J6_RegistrationRequestRefusesABadEMailAndSendsAGoodOne()
        {
            Connected();
            Tap("Clicca qui per chiedere la registrazione");
            Do("type 1 Luca Verdi");
            Do("type 2 luca.verdi");
            // An address without an @ is refused by an alert when sent, before any confirmation is
            // asked.
            Tap("INVIA");
            Assert.Contains("Email errata", Screen);
            Do("answer OK");
            Do("type 2 luca.verdi@acme.it");
            Tap("INVIA");
            Assert.Contains("Confermi la registrazione con nome 'Luca Verdi' e email 'luca.verdi@acme.it' ?", Screen);
            // Only after the confirmation is answered yes does the request reach the server, which
            // then holds exactly one registration, carrying the typed e-mail.
            Do("answer Sì");
            Assert.Contains("Richiesta di registrazione confermata", Screen);
            Do("answer OK");
            Assert.Contains("[Login]", Screen);
            Assert.Equal("luca.verdi@acme.it", Server.Store.Registrations.Single().mail);
        }

        [Fact]
        public void J7_J8_PrivacyIsAcceptedAfterLoginAndReadFromSettings()
        {
            Connected();
            // This account signs in to a modal privacy page first; accepting it shows an alert,
            // then the agenda, and marks the account on the server.
            SignIn(Anna, AnnaPassword);
            Assert.Contains("[Privacy] (modal)", Screen);
            Tap("Accetto");
            Assert.Contains("Privacy policy accettata.", Screen);
            Do("answer OK");
            Assert.Contains("La mia agenda", Screen);
            Assert.True(Server.Store.UserById(Anna).PrivacyAccepted);
            Tap("Impostazioni");
            // From the settings page the privacy text opens as a web view; after waiting 1200 ms
            // it still offers no accept button.
            Do($"tap {N("tap area")}");
            Assert.Contains("WebView \"Informativa sul trattamento", Screen);
            Assert.DoesNotContain("Accetto", Do("wait 1200"));
        }

        [Fact]
        public void J37_J40_SettingsShowTheAccountSaveRememberRunCommandsAndLogOut()
        {
            StartSignedIn();
            Tap("Impostazioni");
            Assert.Contains("Label \"Mario Rossi\"", Screen);
            Assert.Contains("Label \"Acme S.p.A.\"", Screen);
            Assert.Contains("Label \"1.0 (1)\"", Screen);
            // Turning the off switch on confirms with an alert that must be answered before the
            // restart.
            Tap("Switch off");
            Assert.Contains("Impostazione salvata", Screen);
            Do("answer OK");
            Restart();
            Assert.Contains("La mia agenda", Screen);   // signed in with the credentials the switch stored
            Tap("Impostazioni");

            // Five taps on the info area open a command prompt; "=version" shows the app version
            // together with the API version.
            Tap("Info & settings", 5);
            Do("answer =version");
            Assert.Contains("text: \"1.0 (1) - api:1.0\"", Screen);
            Do("answer OK");
            Do("wait 600");
            Tap("Info & settings", 5);
            // The beaconmaxrssi command asks for a value in a second prompt, and the answered 80
            // is applied to Beacon_MaxRssi at once.
            Do("answer =beaconmaxrssi");
            Do("answer =80");
            Assert.Equal(80, App.Beacon_MaxRssi);

            // Logging out after confirming turns remember me off and blanks the stored user,
            // unlike the restart above, which kept them.
            Tap("Esci");
            Do("answer Sì");
            Assert.Contains("[Login]", Screen);
            Assert.False(App.RememberLogin);
            Assert.Equal("", App.Properties["user"]);
        }

        /// <summary>
        /// Wraps a raw body and status as a RestAPIResult so the deserializers can be fed canned
        /// replies without any network call.
        /// </summary>
        static RestAPIResult Reply(string body, HttpStatusCode status = HttpStatusCode.OK) => new RestAPIResult { Status = status, Value = body };

        [Fact]
        public void RestApiReadsResponseErrorListSingleAndSurvivesBadReplies()
        {
            StartApp();
            // The reply is an array whose first element wraps the payload under response; a list
            // target receives the inner array.
            var list = RestAPI.DeserializeResponse<List<GeneralResponse>>(Reply("[{\"response\":[{\"response\":\"A\"},{\"response\":\"B\"}]}]"));
            Assert.Equal(new[] { "A", "B" }, list.Select(r => r.response));
            // A single-object target takes the first element of that inner array.
            Assert.Equal("A", RestAPI.DeserializeResponse<GeneralResponse>(Reply("[{\"response\":[{\"response\":\"A\"}]}]")).response);
            // Here response holds an object rather than an array, and it is read with the extra
            // argument set to true.
            Assert.Equal("1.0", RestAPI.DeserializeResponse<WebServerItem>(Reply("[{\"response\":{\"apiversion\":\"1.0\"}}]"), true).apiversion);
            // DeserializeResult reads the error member of a 400 reply.
            Assert.Equal("no", RestAPI.DeserializeResult<GeneralResponse>(Reply("[{\"error\":{\"error\":\"no\"}}]", HttpStatusCode.BadRequest)).error);
            // A reply holding only error yields an object with a null response from
            // DeserializeResponse, but null itself from Deserialize when NullIfNotFound is set.
            Assert.Null(RestAPI.DeserializeResponse<GeneralResponse>(Reply("[{\"error\":\"x\"}]")).response);
            Assert.Null(RestAPI.Deserialize<GeneralResponse>(Reply("[{\"error\":\"x\"}]"), "response", NullIfNotFound: true));
            // Unparsable JSON gives an empty list from DeserializeResponse, while
            // DeserializeGeneral throws on the same input.
            Assert.Empty(RestAPI.DeserializeResponse<List<GeneralResponse>>(Reply("{not json")));
            Assert.True(RestAPI.DeserializeGeneral(Reply("[{\"response\":\"OK\"}]")).isOK);
            Assert.ThrowsAny<System.Exception>(() => RestAPI.DeserializeGeneral(Reply("{not json")));
        }

        [Fact]
        public void WithoutNetworkRestApiAnswersNotFoundWithoutCallingTheServer()
        {
            StartApp();
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            try
            {
                // The call is run synchronously; while offline it must come back as NotFound with
                // a null Value instead of throwing.
                var r = RestAPI.RestCallAsync(null, Server.Url, "", "login", "LOGIN", null).GetAwaiter().GetResult();
                Assert.Equal(HttpStatusCode.NotFound, r.Status);
                Assert.Null(r.Value);
            }
            finally { Connectivity.SetNetworkAccess(NetworkAccess.Internet); }
        }

    }
}
