using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Device;
using Android.Runtime;
using BriroVan.Droid;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The app on the phone stand-in, started as Android starts it (MainApplication, then
    /// MainActivity), against a fresh booking server stand-in.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        public const string Mario = "mario.rossi@acme.it", MarioPassword = "Mario2024!";
        public const string Anna = "anna.bianchi@acme.it", AnnaPassword = "Anna2024!";

        protected readonly BookingServer.Server Server = BookingServer.Server.Start();
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
        protected string Screen;

        protected string StartApp()
        {
            Phone.Boot(DataFolder);
            var instrumentation = new Instrumentation();
            instrumentation.CallApplicationOnCreate(new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
            instrumentation.CallActivityOnCreate(new MainActivity(), null);
            Phone.WaitQuiet();
            return Screen = Phone.Screen();
        }

        protected void Restart()
        {
            Phone.Shutdown();
            StartApp();
        }

        protected string Do(string command) => Screen = Phone.Do(command);

        /// <summary>The number of the first element on the screen whose line holds the text.</summary>
        protected int N(string text)
        {
            var line = Screen.Split('\n').FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]"));
            Assert.True(line != null, $"no element \"{text}\" on the screen:\n{Screen}");
            return int.Parse(Regex.Match(line.Substring(0, line.IndexOf(text) + text.Length), @"\[(\d+)\][^\[]*$").Groups[1].Value);
        }

        /// <summary>Beacons forgotten 2 s after their last sighting.</summary>
        protected void RealBeacons() => Server.Store.Data.Settings.parameters["beaconmaxblindtime"] = 2;

        /// <summary>Waits (the phone's radio sweeps once a second) until the screen does or does not hold the text.</summary>
        protected void Until(string text, bool shown = true)
        {
            for (int i = 0; i < 40 && Screen.Contains(text) != shown; i++) Do("wait 250");
            Assert.True(Screen.Contains(text) == shown, $"\"{text}\" {(shown ? "never came" : "never went")}:\n{Screen}");
        }

        protected string Tap(string text, int times = 1) => Do($"tap {N(text)}" + (times > 1 ? $" {times}" : ""));
        protected string Type(string field, string text) => Do($"type {N(field)} {text}");

        /// <summary>The hidden server setting: five quick taps on the logo, then the server's address.</summary>
        protected string ConnectToServer()
        {
            if (Screen.Contains("Alert")) Do("answer OK");
            Tap("logo.png", 5);
            Type("Indirizzo del server", Server.Url);
            return Tap("Connetti");
        }

        protected string SignIn(string user = Mario, string password = MarioPassword, bool remember = false)
        {
            Type("Inserisci la tua e-mail", user);
            Type("Inserisci la password", password);
            if (remember) Tap("Switch off");
            return Tap("Accedi");
        }

        /// <summary>A new install, connected to the server and signed in on "La mia agenda".</summary>
        protected string StartSignedIn(string user = Mario, string password = MarioPassword)
        {
            StartApp();
            ConnectToServer();
            SignIn(user, password);
            Assert.Contains("La mia agenda", Screen);
            return Screen;
        }

        public void Dispose()
        {
            Phone.Shutdown();
            Server.Dispose();
            try { Directory.Delete(DataFolder, true); } catch { }
        }
    }
}
