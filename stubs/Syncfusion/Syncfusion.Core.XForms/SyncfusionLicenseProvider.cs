// Stand-in for Syncfusion's SyncfusionLicenseProvider (Syncfusion.Licensing): written from the app's
// caller (App.xaml.cs registers a key at start). This stand-in accepts no key: every key is refused, the
// refusal is written once on the console, and the controls go on working unlicensed.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static readonly object gate = new object();
        static bool told;

        public static void RegisterLicense(string licenseKey)
        {
            lock (gate)
            {
                if (told)
                {
                    return;
                }
                told = true;
            }
            Console.WriteLine("Syncfusion: license key refused (this build accepts no key); the Syncfusion controls run unlicensed.");
        }
    }
}
