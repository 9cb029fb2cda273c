/*
 * Drives the app through the phone's text commands to check four features: parking check-in and
 * check-out near a beacon, push notifications filtered by server and user, the global beacon scan
 * across sleep and resume, and room suggestions from beacons in range. Each test first sets state
 * on the server, such as the blind time, bookings or a room's beacon list, then starts signed in,
 * then taps and reads the screen text. Beacons switched on with "beacon NAME rssi" are switched
 * off again in finally blocks.
 */
using System;
using DorvaLinCommon.Bluetooth;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>Parking (J34), push notifications (J35) and beacons (J36, J20) on the phone.</summary>
    public class ParkingPushBeaconTests : PhoneTest
    {
        /// <summary>A booking of Mario on Sala Verdi (beacon BE_VERDI) from start to end.</summary>
        protected void MarioBooks(string id, DateTime start, DateTime end) => Server.Store.Bookings.Add(new BookingServer.Booking
        { UNIQUEID = id, RESOURCEID = "R1", OWNERID = Mario, COMPANYID = "ACME", SUBJECT = "Riunione " + id, PARTICIPANTS = 8, Start = start, End = end });

        [Fact]
        public void ParkingChecksInNearItsBeaconAndChecksOut()
        {
            // Set on the server before the app starts, so a beacon counts as gone two seconds
            // after its last sighting.
            RealBeacons();
            StartSignedIn();
            Tap("Prenotazioni");
            // Taps the element numbered two after the first parkgrey.png icon.
            Do($"tap {N("parkgrey.png") + 2}");
            Assert.Contains("Prenotazione parcheggio", Screen);
            // Splitting on the label gives one piece more than its number of matches, so two
            // labels give three pieces.
            Assert.Equal(2, Screen.Split("Label \"2\"").Length - 1);
            Assert.DoesNotContain("CHECK-IN", Screen);
            try
            {
                Do("beacon BE_PARK -50");
                // Polls every 250 ms, up to 40 times (about 10 s), while the BE_PARK beacon at -50
                // is heard.
                Until("CHECK-IN");
                Tap("CHECK-IN");
                Assert.Contains("Parcheggio prenotato.", Screen);
                Do("answer OK");
                // After check-in, the element one after the icon shows CHECK-OUT in place of
                // CHECK-IN.
                Do($"tap {N("parkgrey.png") + 1}");
                Assert.Contains("Label \"1\"", Screen);
                Assert.DoesNotContain("CHECK-IN", Screen);
                Tap("CHECK-OUT");
                Assert.Contains("Posto parcheggio liberato.", Screen);
                Do("answer OK");
                Assert.Contains("Non ci sono prenotazioni", Screen);
            }
            finally { Do("beacon -BE_PARK"); }
        }

        [Fact]
        public void PushForThisUserAndServerOpensItsBookingOnTheAgenda()
        {
            MarioBooks("B9", DateTime.Today.AddDays(1).AddHours(9), DateTime.Today.AddDays(1).AddHours(10));
            // Emptying the tray first means "tray 0" counts only the two pushes that follow.
            Shiny.ShinyNotifications.Tray.Clear();
            StartSignedIn();
            Do($"push server={Server.Url} user={Anna} text=\"Altro|Utente\" uniqueid=B9 resourceid=R1");
            Do($"push server=http://altro.example user={Mario} text=\"Altro|Server\" uniqueid=B9 resourceid=R1");
            // Neither the push for Anna nor the push from the other server reached the tray.
            Assert.Contains("tray 0", Screen);
            Do($"push server={Server.Url} user={Mario} text=\"Promemoria|Sala Verdi domani\" uniqueid=B9 resourceid=R1");
            Assert.Contains("(1) \"Promemoria\": \"Sala Verdi domani\"", Do("tray"));
            Tap("Prenotazioni");
            Tap("La mia agenda");
            Assert.Contains("[BookingDetail]", Screen);
            Assert.Contains("Riunione B9", Screen);

            // Opened from the tray, it opens as "La mia agenda" appears again on resume.
            Do("back");
            Do("sleep");
            // Opens the first tray entry after a sleep, which must again lead to the booking
            // detail.
            Do("open 1");
            Assert.Contains("[BookingDetail]", Screen);
        }

        [Fact]
        public void GlobalScanRunsAfterLoginStopsOnSleepAndEmulatesTheListedBeacons()
        {
            RealBeacons();
            StartSignedIn();
            Assert.True(BlueTooth.IsGlobal);
            Tap("Impostazioni");
            Tap("Info & settings", 5);
            // Names the setting and then gives its value through two alert answers, so BE_PUCCINI
            // is emulated without a real beacon.
            Do("answer =emulatebeaconlist");
            Do("answer =BE_PUCCINI");
            Tap("Prenotazioni");
            Assert.Contains("Sala Puccini[*]", Screen);
            Do("sleep");
            Assert.False(BlueTooth.IsGlobal);
            Do("resume");
            Assert.True(BlueTooth.IsGlobal);
        }

        [Fact]
        public void RoomBeaconInRangeIsSuggestedOnTheBookingHome()
        {
            RealBeacons();
            // Gives R2 two beacons, separated by ';'.
            Server.Store.Res("R2").BTH_TEXT = "BE_ROSSINI;BE_ROSSINI2";
            StartSignedIn();
            Tap("Prenotazioni");
            try
            {
                Do("beacon BE_ROSSINI -60");
                Until("Sala Rossini[*]");
                Do("beacon BE_ROSSINI2 -60");   // the room's second beacon keeps it first
                Do("wait 1500");
                Assert.Matches("Sala Rossini\\[\\*\\][\\s\\S]*Sala Verdi", Screen);
                Do("beacon -BE_ROSSINI"); Do("beacon -BE_ROSSINI2");
                Do("beacon BE_PUCCINI -60");
                Until("Sala Puccini[*]");
                Do("beacon -BE_PUCCINI");
                // With no beacon heard, Sala Puccini leaves the list entirely.
                Until("Sala Puccini", false);
                Do("beacon BE_VERDI -60");
                Until("Sala Verdi[*]");
                Do("beacon -BE_VERDI");
                // Sala Verdi only loses its [*] mark.
                Until("Sala Verdi[*]", false);
                Assert.Contains("Label \"Sala Verdi\"", Screen);   // a favourite stays, unmarked
            }
            finally { Do("beacon -BE_PUCCINI"); Do("beacon -BE_VERDI"); Do("beacon -BE_ROSSINI"); Do("beacon -BE_ROSSINI2"); }
        }
    }
}
