/*
 * Checks the Bluetooth scanning layer and its helpers: ScanFilter matching, local scans fed from a
 * global scan, scans changed while a callback holds the scan thread, recovery after a failed scan,
 * and the async Cache. A second class checks the push message service and the navigation renderer
 * on a signed-in phone. BleRadio.Put and Take add and remove emulated peripherals that the scans
 * pick up, and each test removes what it added in a finally. Because scan results arrive on other
 * threads, the tests poll with Until instead of asserting at once, and they lock each list while
 * reading its names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using BriroVan.Services;
using DorvaLinCommon.Bluetooth;
using DorvaLinCommon.Models;
using Firebase.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Shiny;
using Shiny.BluetoothLE.Central;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>The rules the beacon jobs rest on: ScanFilter, local scans over the global list, Cache.</summary>
    public class BeaconRuleTests
    {
        /// <summary>
        /// Builds a test peripheral; when no UUID is given, Uuid is Guid.Empty.
        /// </summary>
        static Peripheral P(string name, Guid uuid = default) => new Peripheral { Name = name, Uuid = uuid };
        /// <summary>
        /// Copies the names under the list's lock so the enumeration is not interrupted by a change
        /// made on another thread.
        /// </summary>
        static string[] Names(ObservableList<Peripheral> list) { lock (list) return list.Select(p => p.Name).ToArray(); }

        /// <summary>
        /// Polls up to 80 times at 100 ms, about 8 seconds, then asserts once more, so a condition
        /// that becomes true late still passes and one that never does fails.
        /// </summary>
        static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 80 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void ScanFilterMatchesNameRegexGuidsOrExactNamesThenRssi()
        {
            var g = Guid.NewGuid();
            // The name regex is matched case-insensitively against the trimmed name, and ^ anchors
            // it. With MaxRssi 70, an RSSI of -69 passes but -70 is refused.
            var byName = new ScanFilter { Name = "^BE_", MaxRssi = 70 };
            Assert.True(byName.Matches(P(" be_room "), -69));
            Assert.False(byName.Matches(P("BE_ROOM"), -70));
            Assert.False(byName.Matches(P("XBE_ROOM")));
            // Without an anchor the regex may match anywhere in the name.
            Assert.True(new ScanFilter { Name = "ROOM" }.Matches(P("BE_ROOM1")));
            // ScanFilter(true) accepts any peripheral, while a filter with no criteria accepts
            // none.
            Assert.True(new ScanFilter(true).Matches(P("x")));
            Assert.False(new ScanFilter().Matches(P("x")));
            // A GUID list matches on Uuid alone, and with no MaxRssi set even -99 passes.
            Assert.True(new ScanFilter { Guids = new[] { g } }.Matches(P("x", g), -99));
            Assert.False(new ScanFilter { Guids = new[] { g } }.Matches(P("x", Guid.NewGuid())));
            // Exact names are compared after trimming, and a longer name is refused.
            Assert.True(new ScanFilter { ExactNames = new[] { "BE_A" } }.Matches(P("BE_A ")));
            Assert.False(new ScanFilter { ExactNames = new[] { "BE_A" } }.Matches(P("BE_AB")));
        }

        [Fact]
        public void LocalScansFollowTheGlobalListThroughTheirOwnFilter()
        {
            // Initialises the Shiny host only when no central manager exists yet, so tests in the
            // same process share one.
            if (ShinyBLE.Central == null) ShinyHost.Init(new BriroVanShinyStartup());
            var all = new ObservableList<Peripheral>();
            var roomA = new ObservableList<Peripheral>();
            var seen = new List<string>();
            BleRadio.Put("BE_A", -60);
            BleRadio.Put("BE_B", -60);
            try
            {
                Assert.True(BlueTooth.StartGlobalScan("^BE_", 100, 2, "*,FAKE"));
                Assert.True(BlueTooth.StartScan("all", new ScanFilter(true), all));
                // Right after the start only the emulated FAKE entry is listed; the two radio
                // peripherals arrive later from the scan thread.
                Assert.Equal(new[] { "FAKE" }, Names(all));
                Until(() => Names(all).Length == 3);

                // Filled at once from the global list; the local RSSI limit is not applied to it; the
                // emulated names are added whatever the filter.
                Assert.True(BlueTooth.StartScan("a", new ScanFilter { Name = "^BE_A$", MaxRssi = 10 }, roomA, (p, added) => { lock (seen) seen.Add((added ? "+" : "-") + p.Name); }));
                Assert.Equal(new[] { "BE_A", "FAKE" }, Names(roomA));
                // Taking BE_A off the radio removes it from roomA, and the callback reports each
                // addition with + and the removal with -, in order.
                BleRadio.Take("BE_A");
                Until(() => !Names(roomA).Contains("BE_A"));
                Assert.Equal(new[] { "+BE_A", "+FAKE", "-BE_A" }, seen);

                // Stopping "a" leaves the global scan and the "all" scan running; roomA stops
                // following, so BE_A reappears in all but not in roomA, which keeps only FAKE.
                BlueTooth.StopScan("a");
                Assert.True(BlueTooth.IsGlobal);
                BleRadio.Put("BE_A", -60);
                Until(() => Names(all).Contains("BE_A"));
                Assert.Equal(new[] { "FAKE" }, Names(roomA));
            }
            finally
            {
                BlueTooth.StopGlobalScan();
                // Removes the emulated peripherals this test added so later tests do not see them.
                BleRadio.Take("BE_A");
                BleRadio.Take("BE_B");
            }
        }

        [Fact]
        public void StartingAndStoppingScansWhileABatchRunsLeavesTheScanRunning()
        {
            if (ShinyBLE.Central == null) ShinyHost.Init(new BriroVanShinyStartup());
            // inBatch signals that "a"'s callback is running; done releases it, and the one-second
            // cap stops a missed signal from holding the scan thread for good.
            var inBatch = new ManualResetEventSlim();
            var done = new ManualResetEventSlim();
            BleRadio.Put("BE_X", -60);
            try
            {
                foreach (var global in new[] { false, true })
                {
                    // "a"'s manager holds the scan thread inside the batch while this thread changes the scans.
                    BlueTooth.StopGlobalScan();
                    inBatch.Reset();
                    done.Reset();
                    if (global) BlueTooth.StartGlobalScan("^BE_", 100, 2);
                    var a = new ObservableList<Peripheral>();
                    BlueTooth.StartScan("a", new ScanFilter(true), a, (p, added) => { inBatch.Set(); done.Wait(1000); });
                    BlueTooth.StartScan("b", new ScanFilter(true));
                    Assert.True(inBatch.Wait(5000));
                    BlueTooth.StopScan("b");
                    BlueTooth.StartScan("c", new ScanFilter(true));
                    // After the release the scan must still deliver: the new peripheral BE_Y has
                    // to reach "a"'s list in both rounds.
                    done.Set();
                    BleRadio.Put("BE_Y", -60);
                    Until(() => Names(a).Contains("BE_Y"));
                    BleRadio.Take("BE_Y");
                }
            }
            finally
            {
                BlueTooth.StopGlobalScan();
                BleRadio.Take("BE_X");
                BleRadio.Take("BE_Y");
            }
        }

        /// <summary>
        /// A startup that registers itself as the central manager; Status reports Available, so a
        /// scan is attempted, and Scan then fails at once on the default scheduler, setting Failed
        /// when the failing sequence ends.
        /// </summary>
        sealed class RadioOff : ShinyStartup, ICentralManager
        {
            public readonly ManualResetEventSlim Failed = new ManualResetEventSlim();
            public override void ConfigureServices(IServiceCollection services) => services.AddSingleton<ICentralManager>(this);
            public AccessState Status => AccessState.Available;
            public IObservable<IScanResult> Scan() => Observable.Throw<IScanResult>(new Exception("radio off"), Scheduler.Default).Finally(Failed.Set);
        }

        [Fact]
        public void AScanThatFailedIsStartedAgainByTheNextStartScan()
        {
            var off = new RadioOff();
            var list = new ObservableList<Peripheral>();
            BlueTooth.StopGlobalScan();
            ShinyHost.Init(off);
            try
            {
                // StartScan still returns true, since the failure only arrives later through the
                // observable.
                Assert.True(BlueTooth.StartScan("x", new ScanFilter(true)));
                Assert.True(off.Failed.Wait(5000));
                // With a working manager back, the next StartScan must start a fresh scan rather
                // than count on the failed one, so BE_E reaches the list.
                ShinyHost.Init(new BriroVanShinyStartup());
                BleRadio.Put("BE_E", -60);
                Assert.True(BlueTooth.StartScan("e", new ScanFilter(true), list));
                Until(() => Names(list).Contains("BE_E"));
            }
            finally
            {
                // Restores the working startup even when an assertion failed, so later tests do
                // not get the failing manager.
                ShinyHost.Init(new BriroVanShinyStartup());
                BlueTooth.StopScan();
                BleRadio.Take("BE_E");
            }
        }

        [Fact]
        public void CacheLoadsEachKeyOnceAndKeepsNoNull()
        {
            int calls = 0;
            // The loader counts its calls and returns null for "none" and the upper-cased key
            // otherwise.
            var cache = new Cache<string, string>(async k => { calls++; await Task.Yield(); return k == "none" ? null : k.ToUpper(); });
            Assert.Equal("A", cache["a"]);
            Assert.Equal("A", cache["a"]);
            // A null result is not stored, so "none" is loaded on each access: that makes three
            // calls in all but leaves one entry.
            Assert.Null(cache["none"]);
            Assert.Null(cache["none"]);
            Assert.Equal((3, 1), (calls, cache.Count));
            // Clear drops the entry, so "a" is loaded again and the call count reaches 4.
            cache.Clear();
            Assert.Equal("A", cache["a"]);
            Assert.Equal(4, calls);
        }
    }

    /// <summary>Rules of the Android head: FireBaseMessagingSvc's message filter (on the signed-in app), the navigation renderer's title.</summary>
    public class SignedInRuleTests : PhoneTest
    {
        [Fact]
        public void PushForThisServerAndSignedInUserBecomesANotificationWithTitleAndBody()
        {
            var svc = new FireBaseMessagingSvc();
            // Handling a new token and a message must not throw while no app exists.
            Xamarin.Forms.Application.Current = null;   // a new token and a push before the app is loaded
            svc.OnNewToken("T0");
            svc.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["server"] = "s", ["user"] = Mario, ["text"] = "x" }));
            StartSignedIn();
            // The tray is cleared after sign-in so anything raised by the early message is not
            // counted.
            ShinyNotifications.Tray.Clear();
            // Sends a message with text, server and user, defaulting to this server and the
            // signed-in account. It returns the tray's notification as title/message, or null when
            // none was shown; more than one notification would make SingleOrDefault throw.
            string Send(string text, string server = null, string user = Mario)
            {
                ShinyNotifications.Tray.Clear();
                svc.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["server"] = server ?? Server.Url, ["user"] = user, ["text"] = text, ["uniqueid"] = "B1" }));
                var n = ShinyNotifications.Tray.SingleOrDefault();
                return n == null ? null : n.Title + "/" + n.Message;
            }
            try
            {
                // The text splits at | into title and body, and the message's uniqueid reaches the
                // notification payload.
                Assert.Equal("Titolo/Corpo", Send("Titolo|Corpo"));
                Assert.Equal("B1", NotificationDelegate.LastNotification.Payload["uniqueid"]);
                // Without a | the whole text becomes the body with an empty title; with three
                // parts only the first two are used.
                Assert.Equal("/Solo corpo", Send("Solo corpo"));
                Assert.Equal("A/B", Send("A|B|C"));
                // No notification is shown for another server, another user, a message without
                // text, or a message without server and user.
                Assert.Null(Send("x", server: "http://altro.example"));
                Assert.Null(Send("x", user: Anna));
                svc.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["server"] = Server.Url, ["user"] = Mario }));
                svc.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["text"] = "x" }));
                Assert.Empty(ShinyNotifications.Tray);
                // After logging out, even a matching message is ignored.
                App.Current.LoggedIn = false;
                Assert.Null(Send("x"));
            }
            finally
            {
                // Resets the shared last notification and the tray so they do not leak into other
                // tests.
                NotificationDelegate.SetLastNotification(null);
                ShinyNotifications.Tray.Clear();
            }
        }

        [Fact]
        public void NavigationRendererStylesTheTitleAddedAfterAnotherChild()
        {
            var ctx = new Android.Content.ContextWrapper();
            var renderer = new OneBookingNavigationPageRenderer(ctx);
            var toolbar = new AndroidX.AppCompat.Widget.Toolbar(ctx);
            var title = new AndroidX.AppCompat.Widget.AppCompatTextView(ctx);
            // Another child is added after the toolbar, and the title joins the toolbar only
            // afterwards, yet the renderer must still centre it.
            renderer.AddView(toolbar);
            renderer.AddView(new Android.Views.View(ctx));
            toolbar.AddView(title);
            Assert.Equal(Android.Views.TextAlignment.Center, title.TextAlignment);
        }
    }
}
