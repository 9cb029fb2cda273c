/*
 * Keeps the app's settings in the persisted Properties dictionary and exposes them as typed
 * properties, each with a default for when its key is missing. The constructor writes first-start
 * defaults, restores the encrypted credentials, sets a fallback server and opens the Login page.
 * OnResume and OnSleep start and stop the global Bluetooth beacon scan using the beacon settings.
 * doCmd lets a user read any stored key by name and edit the beacon keys, restarting the scan
 * afterwards. PushAsync avoids stacking two pages of the same type.
 */
using Syncfusion.Licensing;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.Helpers;
using BriroVan.Interfaces;
using BriroVan.Models;
using DorvaLinCommon.Bluetooth;

namespace BriroVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        #region Varibili locali

        /// <summary>
        /// Read once, when the App is constructed, from the platform's IAppVersion service; doCmd
        /// shows it under the "version" command.
        /// </summary>
        public readonly string Version = DependencyService.Get<IAppVersion>().Description;
        
        // Ambiente di connessione sugli XPortal
        public string WebServer
        {
            // Yields null when the "server" key is absent or holds something other than a string.
            get
            {
                return Properties.TryGetValue("server", out var xWebServer) ? xWebServer as string : null;
            }
            set
            {
                Properties["server"] = value; // Salva subito nelle properties
            }
        }

        /// <summary>
        /// Kept in memory only and never persisted; doCmd shows it after Version.
        /// </summary>
        public string WebApiVersion { get; set; } = null;


        /// <summary>
        /// Its key "spblogo" also marks first start in the constructor, which writes "" here so the
        /// key exists from then on.
        /// </summary>
        public string HttpPribenixLogo
        {
            get
            {
                return Properties.TryGetValue("spblogo", out var s) ? s as string : null;
            }
            set
            {
                Properties["spblogo"] = value; // Salva subito nelle properties
            }
        }

        /// <summary>
        /// User and Password stay in memory; the constructor fills them from the stored "user" and
        /// "password" values after Decrypt.
        /// </summary>
        public string User { get; set; }
        public string Password { get; set; }
        public bool RememberLogin
        {
            get
            {
                // The stored value must be a bool, as the setter writes it; a missing key means
                // false.
                return Properties.TryGetValue("rememberlogin", out var xRemember) ? (bool)xRemember : false;
            }
            set
            {
                Properties["rememberlogin"] = value; // Salva subito nelle properties
            }
        }

        /// <summary>
        /// Starts false and is not persisted; OnResume starts the beacon scan only once this is
        /// true.
        /// </summary>
        public bool LoggedIn { get; set; } = false;

        public string NotifyToken { get; set; }

        public Guid Beacon_UUID
        {
            get
            {
                // Stored as the Guid's string form and parsed back on read; a missing key gives
                // Guid.Empty.
                return Properties.TryGetValue("beaconuuid", out var guid) ? Guid.Parse(guid as string) : Guid.Empty;
            }
            set
            {
                Properties["beaconuuid"] = value.ToString();
            }
        }

        public bool UseBeacons
        {
            get
            {
                return Properties.TryGetValue("usebeacons", out var xVal) ? (bool)xVal : false;
            }
            set
            {
                Properties["usebeacons"] = value;
            }
        }

        public bool EmulateAllBeacons
        {
            get
            {
                // True when the list begins with "*", e.g. "*" or "*BE_01"; a null list gives
                // false.
                return EmulateBeaconList?.StartsWith("*") ?? false;
            }
        }

        public string EmulateBeaconList
        {
            get
            {
                return Properties.TryGetValue("emulatebeaconlist", out var s) ? s as string : null;
            }
            set
            {
                Properties["emulatebeaconlist"] = value;
            }
        }

        public string Beacon_Filter
        {
            get
            {
                return Properties.TryGetValue("beaconfilter", out var s) ? s as string : null;
            }
            set
            {
                Properties["beaconfilter"] = value;
            }
        }

        public int Beacon_MaxRssi
        {
            get
            {
                // Default 100, which the constructor's comment describes as 100%.
                return Properties.TryGetValue("beaconmaxrssi", out var s) ? (int)s : 100;
            }
            set
            {
                Properties["beaconmaxrssi"] = value;
            }
        }

        public int Beacon_MaxBlindTime
        {
            get
            {
                return Properties.TryGetValue("beaconmaxblindtime", out var s) ? (int)s : 20; // 20 secondi predefinito
            }
            set
            {
                Properties["beaconmaxblindtime"] = value;
            }
        }

        public Color PendigMeetingColor
        {
            get
            {
                // Colours are stored as hex strings through ToHex and read back with FromHex; Gold
                // when the key is missing.
                return Properties.TryGetValue("pendingmeetingcolor", out var s) ? Color.FromHex(s.ToString()) : Color.Gold;
            }
            set
            {
                Properties["pendingmeetingcolor"] = value.ToHex();
            }
        }

        public Color RefusedMeetingColor
        {
            get
            {
                return Properties.TryGetValue("refusedmeetingcolor", out var s) ? Color.FromHex(s.ToString()) : Color.FromHex("#e11b22"); // Rosso PRIBENIX
            }
            set
            {
                Properties["refusedmeetingcolor"] = value.ToHex();
            }
        }


        public string Css
        {
            get
            {
                return Properties.TryGetValue("css", out var s) ? s as string : null;
            }
            set
            {
                Properties["css"] = value;
            }
        }

        public string AppLanguage
        {
            get
            {
                // Falls back to "it" when no language is stored.
                return Properties.TryGetValue("lang", out var lang) ? lang as string : "it";
            }
            set
            {
                Properties["lang"] = value; // Salva subito nelle properties

                // Also starts a save of all properties; the call is not awaited, so the setter
                // returns before the save completes.
                SavePropertiesAsync(); // Salva in modo asyncrono
            }
        }


        /// <summary>
        /// In memory only; nothing in this class sets or reads it.
        /// </summary>
        public LoginItem UserProfile { get; set; }


        /*
        Value Meaning 
        1   Enables Register TabBar (iOS)
        2   Enables Register TabBar (Android)
        4   Test feature
        */
        public long AdvancedParameters
        {
            get
            {
                // A bit mask read with the table above; e.g. 5 = 1 | 4 turns on the iOS register
                // tab bar and the test feature.
                return Properties.TryGetValue("advancedparameters", out var parms) ? (long)parms : 0;
            }
            set
            {
                Properties["advancedparameters"] = value;
                SavePropertiesAsync(); // Salva in modo asyncrono
            }
        }
        public bool RegisterVisible
        {
            get
            {
                // Each platform checks only its own bit: a value of 2 gives true on Android and
                // false on iOS.
                return (DeviceInfo.Platform == DevicePlatform.iOS && (AdvancedParameters & 1) == 1) || (DeviceInfo.Platform == DevicePlatform.Android && (AdvancedParameters & 2) == 2);
            }
        }

        public bool TestFeatureEnabled
        {
            get
            {
                return (AdvancedParameters & 4) == 4;
            }
        }

        /// <summary>
        /// Hides Application.Current so callers get the App type directly; it is null if the
        /// running application is not an App.
        /// </summary>
        public static new App Current
        {
            get
            {
                return Application.Current as App;
            }
        }

        #endregion

        public App()
        {
            InitializeComponent();

            //Syncfusion Xamarin
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");


            // The UI culture is set to Italian on every start, whatever AppLanguage holds.
            System.Globalization.CultureInfo.CurrentUICulture = new CultureInfo("it");


            // Primo avvio
            if (!Properties.ContainsKey("spblogo"))
            {
                // Runs only while "spblogo" is missing; because HttpPribenixLogo is set below,
                // later starts skip this block. Setting AppLanguage here also saves the
                // properties.
                AppLanguage = "it";
                HttpPribenixLogo = "";

                UseBeacons = false;
                Beacon_Filter = "^BE_";   // UUID regex formula per Beacon_UUID
                Beacon_MaxRssi = 100;   // 100%
                Beacon_MaxBlindTime = 20;  // 20 secondi
                Beacon_UUID = Guid.Empty;
            }

            // Credentials are kept encrypted in Properties and decrypted only into the in-memory
            // fields.
            if (Properties.TryGetValue("user", out var user))
                User = (user as string).Decrypt();
            if (Properties.TryGetValue("password", out var password))
                Password = (password as string).Decrypt();

            // The built-in server is only the default when no server is stored.
            if (string.IsNullOrEmpty(WebServer))
                WebServer = "booking.example";

            // The Login page is always the first page shown.
            MainPage = new Views.Login(false);
        }


        public static async Task PushAsync(Page pg)
        {
            var rootnav = Current.MainPage.Navigation;

            // Only the top of the stack is checked, not pages further down.
            var pgstack = rootnav.NavigationStack.Count;

            // Se la pagina che sto cercando di aprire è uguale a quella attualmente visualizzata
            // evita di crearla e visualizzarla nuovamente!
            if (pgstack > 0 && rootnav.NavigationStack[pgstack - 1].GetType() == pg.GetType())
                return;

            // Pushed with animation.
            await rootnav.PushAsync(pg, true);
        }


        #region Lifecycle

        protected override void OnResume()
        {
            base.OnResume();

            // No scan before login, so resuming on the login screen leaves Bluetooth idle.
            if (!LoggedIn)
                return;

            // Skipped when a global scan is already running, so resuming does not start a second
            // one.
            if (Current.UseBeacons && !BlueTooth.IsGlobal)
                BlueTooth.StartGlobalScan(Current.Beacon_Filter, Current.Beacon_MaxRssi, Current.Beacon_MaxBlindTime, EmulateBeaconList);
        }

        protected override void OnSleep()
        {
            base.OnSleep();

            // Stops whenever beacons are enabled, whether or not the user is logged in.
            if (Current.UseBeacons)
                BlueTooth.StopGlobalScan();
        }
        #endregion


        /// <summary>
        /// Two prompts: the first takes a key name, the second shows that key's current value and
        /// takes a new one. Any exception, such as a failed parse of the typed value, is caught and
        /// ignored, and the setting keeps its old value.
        /// </summary>
        public async Task doCmd(Page pg)
        {
            try
            {
                string exec = await pg.DisplayPromptAsync("cmd", "", "OK", "Cancel");

                object currentvalue;
                // "version" is a pseudo-key that shows Version and WebApiVersion; any other text
                // is looked up directly in Properties.
                if (exec == "emulatebeaconlist")
                    currentvalue = EmulateBeaconList;
                else if (exec == "version")
                    currentvalue = Version + " - api:" + WebApiVersion;
                else
                    Properties.TryGetValue(exec, out currentvalue);

                // The current value fills the prompt's initial text; a missing key gives an empty
                // field. Cancel returns null and ends the command.
                var setvalue = await pg.DisplayPromptAsync(exec, "", "OK", "Cancel", null, -1, null, $"{currentvalue}");
                if (setvalue != null)
                {
                    // Only the five beacon keys below are written back and restart the scan; any
                    // other key, e.g. "lang", is shown but the edited value is discarded.
                    bool restartglobalscan = true;
                    switch (exec)
                    {
                        case "usebeacons":
                            // bool.Parse accepts "true" or "false" in any letter case; other text
                            // throws before UseBeacons changes.
                            UseBeacons = bool.Parse(setvalue);
                            break;
                        case "emulatebeaconlist":
                            EmulateBeaconList = setvalue;
                            break;
                        case "beaconfilter":
                            Beacon_Filter = setvalue;
                            break;
                        case "beaconmaxrssi":
                            // int.Parse throws on non-numeric text, so Beacon_MaxRssi keeps its
                            // old value.
                            Beacon_MaxRssi = int.Parse(setvalue);
                            break;
                        case "beaconmaxblindtime":
                            Beacon_MaxBlindTime = int.Parse(setvalue);
                            break;
                        default:
                            // restart automatico del global scan non necessaria
                            restartglobalscan = false;
                            break;
                    }

                    // The scan is restarted with the new settings, or stopped when UseBeacons is
                    // now false.
                    if (restartglobalscan)
                        if (UseBeacons)
                            BlueTooth.StartGlobalScan(Current.Beacon_Filter, Current.Beacon_MaxRssi, Current.Beacon_MaxBlindTime, EmulateBeaconList); // Riavvia.
                        else
                            BlueTooth.StopGlobalScan();
                }
            }
            catch
            {

            }
        }
    }
}
