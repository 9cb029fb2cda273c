/*
 * Tests the agenda list and the booking detail by writing bookings directly into the server store,
 * starting the app signed in, then tapping cards and answering dialogs. The tests keep the Booking
 * objects they seeded and read them after the app acts, since the server changes those same
 * objects (checked-in, checked-out, extended, renamed). BookingPhoneTest supplies the seeding
 * helpers (one booking, one running now, a three-day series, a desk pool booking) and TapArea,
 * which taps the card or link row that holds a given text. Data is seeded before StartSignedIn,
 * except where a test adds a clashing booking partway through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using BookingServer;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>Bookings put straight into the server stand-in, and taps on the cards and link rows that show them.</summary>
    public abstract class BookingPhoneTest : PhoneTest
    {
        /// <summary>
        /// Two days ahead at 9:00, so seeded bookings are always in the future and on a different
        /// day from the booking tests' tomorrow.
        /// </summary>
        protected static DateTime Day => DateTime.Today.AddDays(2).AddHours(9);
        /// <summary>
        /// A daily recurrence ending after three occurrences, matching the three bookings Series
        /// creates and the text J10 expects.
        /// </summary>
        protected const string Rec = "{\"Repeat\":\"day\",\"RepeatEvery\":1,\"WeekDays\":0,\"Ends\":\"after\",\"EndsAfter\":3,\"EndsOn\":\"2030-01-01T00:00:00\"}";

        protected Booking Book(string res, DateTime start, DateTime end, string subject, string owner = Mario)
        {
            // PARTICIPANTS is set to 1, and COMPANYID is set to the same value Seed uses.
            var b = new Booking { UNIQUEID = Server.Store.NewId(), RESOURCEID = res, OWNERID = owner, COMPANYID = "ACME", SUBJECT = subject, PARTICIPANTS = 1, Start = start, End = end };
            // Only the list insert is done under the store's lock; the returned object is changed
            // later by the tests and by the app.
            lock (Server.Store.Lock) Server.Store.Bookings.Add(b);
            return b;
        }

        /// <summary>
        /// Starts ten minutes before and ends thirty minutes after the store's current time, so it
        /// is running now, which check-in, extend and check-out need.
        /// </summary>
        protected Booking Now(string res, string subject) => Book(res, Store.Now.AddMinutes(-10), Store.Now.AddMinutes(30), subject);

        /// <summary>Three daily occurrences of one series from Day on.</summary>
        protected List<Booking> Series(string subject) => Enumerable.Range(0, 3).Select(i =>
        {
            // Occurrence i starts i days after Day and lasts an hour.
            var b = Book("R1", Day.AddDays(i), Day.AddDays(i).AddHours(1), subject);
            // The shared MASTER_UNIQUEID "M1" ties the three into one series; J15 reads them back
            // by it.
            b.MASTER_UNIQUEID = "M1"; b.Recurrence = JsonNode.Parse(Rec).AsObject();
            return b;
        }).ToList();

        /// <summary>The desk pool with a slot now ("Prima") and the next one ("Seconda"); the user's booking in "Prima".</summary>
        protected Booking Desk(string owner = Mario)
        {
            // The slots end at 23:58 and 23:59: from 23:55 on, the test waits for the new day.
            while (DateTime.Now.TimeOfDay >= new TimeSpan(23, 55, 0)) Thread.Sleep(1000);
            // Replaces the pool's slots with one that runs until 23:58 and one after it, so "now"
            // always falls in the first slot.
            Server.Store.Res("101").Slots = new List<Slot> { new Slot { DESCRIPTION = "Prima", HSTART = "00:00", HEND = "23:58" }, new Slot { DESCRIPTION = "Seconda", HSTART = "23:58", HEND = "23:59" } };
            // The booking covers the whole first slot of today, which lets J13 move it into the
            // second.
            var b = Book("101", DateTime.Today, DateTime.Today.AddHours(23).AddMinutes(58), "", owner);
            b.POOL = "Prima";
            return b;
        }

        /// <summary>Taps the tap area (a card, a link row) that holds the text.</summary>
        protected string TapArea(string text)
        {
            var lines = Screen.Split('\n');
            var i = Array.FindIndex(lines, l => l.Contains(text));
            Assert.True(i >= 0, $"no \"{text}\" on the screen:\n{Screen}");
            while (i >= 0 && !lines[i].Contains("tap area")) i--;
            return Do("tap " + Regex.Match(lines[i], @"\[(\d+)\]").Groups[1].Value);
        }

        /// <summary>
        /// Answers the dialog now shown with the given button text.
        /// </summary>
        protected string Answer(string button) => Do("answer " + button);
    }

    /// <summary>"La mia agenda" and what the booking detail does with one booking (J9–J18, J41, J42).</summary>
    public class MyBookingTests : BookingPhoneTest
    {
        [Fact]
        public void J9_ListsMyBookingsByDayAndReloadsOnPull()
        {
            StartSignedIn();
            Assert.Contains("Non ci sono prenotazioni", Screen);
            // Status "3" is expected to appear as DA AUTORIZZARE and status "2" as RIFIUTATA, each
            // before its subject.
            Book("R3", Day.AddDays(1), Day.AddDays(1).AddHours(1), "Budget").FLG_CONFIRM_STATUS = "3";
            Book("R2", Day.AddDays(1).AddHours(2), Day.AddDays(1).AddHours(3), "Evento").FLG_CONFIRM_STATUS = "2";
            Book("R1", Day, Day.AddHours(1), "Kick-off");
            // The bookings are added after the app has shown an empty list, so they appear only
            // after the pull-to-refresh.
            Do($"refresh {N("ListView")}");
            var it = new CultureInfo("it-IT");
            // Day headers use Italian names and sort the earlier day, with its 09:00 start, before
            // the later one.
            Assert.Matches($"(?s){Day.ToString("dddd dd MMMM", it)}.*Kick-off.*09:00 -.*{Day.AddDays(1).ToString("dddd dd MMMM", it)}.*DA AUTORIZZARE.*Budget.*RIFIUTATA.*Evento", Screen);
            Assert.DoesNotContain("Non ci sono prenotazioni", Screen);
            Assert.Single(Regex.Matches(Screen, "RIFIUTATA"));
        }

        [Fact]
        public void J10_DetailShowsTheBookingAndOnlyTheAllowedButtons()
        {
            // Only the first occurrence gets a description; it is the one opened, being the
            // earliest card.
            Series("Kick-off")[0].DESCRIPTION = "Portare i conti";
            StartSignedIn();
            TapArea("Kick-off");
            Assert.Contains("Sala Verdi", Screen);
            Assert.Contains(Day.ToString("dd/MM/yyyy - HH:mm"), Screen);
            Assert.Contains("Ricorrenza: Ogni giorno; termina dopo 3 occorrenze", Screen);
            Assert.Contains("Mario Rossi", Screen);
            Assert.Contains("Portare i conti", Screen);
            Assert.Contains("Modifica Prenotazione", Screen);
            Assert.Contains("Elimina Prenotazione", Screen);
            // A future booking shows neither check-in, check-out, extend nor room commands.
            foreach (var hidden in new[] { "CHECK-IN", "CHECK-OUT", "Posticipa", "Comandi sala", "RIFIUTATA" })
                Assert.DoesNotContain(hidden, Screen);
        }

        [Fact]
        public void J11_ChecksInWithThePinOnceTheRoomBeaconIsNear()
        {
            RealBeacons();
            var b = Now("R2", "Colloquio");
            StartSignedIn();
            TapArea("Colloquio");
            // With no beacon in range, CHECK-IN is hidden even for a running booking.
            Assert.DoesNotContain("CHECK-IN", Screen);
            TapArea("Partecipanti");
            Do("back");
            try
            {
                // A beacon seen at -60 makes the button appear; removing it hides the button
                // again, and bringing it back shows it once more.
                Do("beacon BE_ROSSINI -60");
                Until("CHECK-IN");
                Do("beacon -BE_ROSSINI");
                Until("CHECK-IN", false);
                Do("beacon BE_ROSSINI -60");
                Until("CHECK-IN");
                Tap("CHECK-IN");
                // The first PIN is refused with a message, after which the dialog accepts the
                // second PIN.
                Answer("=1111");
                Assert.Contains("WRONG PIN", Screen);
                Answer("=4821");
                Assert.Contains("Check-in eseguito!", Screen);
                Answer("OK");
            }
            finally { Shiny.BluetoothLE.Central.BleRadio.Take("BE_ROSSINI"); }
            // b is the object in the store, so the check-in done through the app is visible on it.
            Assert.True(b.CheckedIn);
            Assert.DoesNotContain("CHECK-IN", Screen);
        }

        [Fact]
        public void J12_DeletesOneBookingAnOccurrenceOrTheWholeSeries()
        {
            var series = Series("Serie");
            var single = Book("R3", Day, Day.AddHours(1), "Singola");
            StartSignedIn();
            TapArea("Singola");
            Tap("Elimina Prenotazione");
            Answer("Sì");
            Assert.Contains("Prenotazione cancellata.", Screen);
            Answer("OK");
            TapArea("Serie");
            Tap("Elimina Prenotazione");
            // Deleting a single instance removes only the opened occurrence; the single booking is
            // already gone, leaving the other two occurrences.
            Answer("Singola istanza");
            Answer("OK");
            // The comparison is by reference against the seeded objects, which still sit in the
            // store.
            Assert.Equal(new[] { series[1], series[2] }, Server.Store.Bookings.Where(b => b.OWNERID == Mario));
            TapArea("Serie");
            Tap("Elimina Prenotazione");
            Answer("Tutta la ricorrenza");
            Answer("OK");
            Assert.DoesNotContain(Server.Store.Bookings, b => b.OWNERID == Mario);
            Assert.Contains("Non ci sono prenotazioni", Screen);
        }

        [Fact]
        public void J13_ExtendsARoomBy30MinutesAndADeskIntoTheNextSlotUnlessRefused()
        {
            var room = Now("R1", "Kick-off");
            var desk = Desk();
            StartSignedIn();
            TapArea("Kick-off");
            Tap("Posticipa");
            Answer("Sì");
            // room.End is read after the extension, so the message must show the new end time.
            Assert.Contains($"termina alle {room.End:HH:mm}.", Screen);
            Answer("OK");
            TapArea("Open space");
            Tap("Posticipa");
            Answer("Sì");
            Assert.Contains("Prenotazione posticipata alla successiva fascia oraria.", Screen);
            // The desk booking object now names the second slot.
            Assert.Equal("Seconda", desk.POOL);
            Answer("OK");
            TapArea("Kick-off");
            // A booking by another owner that starts right at the new end leaves no free 30
            // minutes, so the next extension is refused.
            Book("R1", room.End, room.End.AddHours(1), "Dopo", Anna);
            Tap("Posticipa");
            Answer("Sì");
            Assert.Contains("non è stato possibile posticipare", Screen);
            Assert.Contains("Risorsa non disponibile nei 30 minuti successivi", Screen);
        }

        [Fact]
        public void J14_ChecksOutOfARoomAndOfADesk()
        {
            var room = Now("R1", "Kick-off");
            var desk = Desk();
            StartSignedIn();
            foreach (var card in new[] { "Kick-off", "Open space" })
            {
                TapArea(card);
                Tap("CHECK-OUT");
                Answer("Sì");
                Assert.Contains("Check out completato", Screen);
                Answer("OK");
            }
            // Both seeded objects are flagged as checked out by the app's actions.
            Assert.True(room.CheckedOut && desk.CheckedOut);
        }

        [Fact]
        public void J15_EditsOneOccurrenceThenTheSeries()
        {
            var series = Series("Serie");
            StartSignedIn();
            TapArea("Serie");
            Tap("Modifica Prenotazione");
            Answer("Singola istanza");
            Type("Inserisci l'oggetto", "Solo questa");
            Tap("SALVA");
            Assert.Contains("Prenotazione confermata.", Screen);
            Answer("OK");
            // Editing one occurrence renames only the first; the list holds the store's own
            // objects.
            Assert.Equal(new[] { "Solo questa", "Serie", "Serie" }, series.Select(b => b.SUBJECT));
            TapArea("Serie");
            Tap("Modifica Prenotazione");
            Answer("Tutta la ricorrenza");
            Type("Inserisci l'oggetto", "Tutte");
            Tap("SALVA");
            Answer("OK");
            // After the series edit all bookings sharing the master id carry the new subject.
            Assert.Equal(new[] { "Tutte", "Tutte", "Tutte" }, Server.Store.Bookings.Where(b => b.MASTER_UNIQUEID == "M1").Select(b => b.SUBJECT));
        }

        [Fact]
        public void J16_J17_ShowTheAttendeesAndServicesReadOnly()
        {
            var b = Book("R1", Day, Day.AddHours(1), "Kick-off");
            // Attendees and services are added as JSON objects with the fields the detail pages
            // read.
            b.Attendees.Add(JsonNode.Parse("{\"FULLNAME\":\"Giulia Verdi\",\"EMAIL\":\"giulia.verdi@acme.it\",\"SIPADDRESS\":\"\"}").AsObject());
            b.Services.Add(JsonNode.Parse("{\"SERVICES_ID\":\"COFFEE\",\"SERVICES_DESC\":\"Coffee break\",\"SERVICE_ICON\":\"\",\"REQUIRED_QUANTITY\":1,\"SERVICES_QUANTITY\":\"2\"}").AsObject());
            StartSignedIn();
            TapArea("Kick-off");
            TapArea("Partecipanti");
            Assert.Contains("Label \"Giulia Verdi\"", Screen);
            // Opened from an existing booking, both lists are read-only, so no CONFERMA button is
            // shown.
            Assert.DoesNotContain("CONFERMA", Screen);
            Do("back");
            TapArea("Servizi aggiuntivi");
            Assert.Contains("Label \"Coffee break\"", Screen);
            Assert.DoesNotContain("CONFERMA", Screen);
        }

        [Fact]
        public void J18_ShowsTheColleaguesInTheSameDeskArea()
        {
            Desk();
            // The other owner's desk in the same pool, checked in now, is what makes them appear
            // as a colleague in the area.
            Desk(Anna).CheckInAt = Store.Now;
            StartSignedIn();
            TapArea("Open space");
            TapArea("Colleghi presenti in quest'area");
            Assert.Contains("Colleghi in quest'area", Screen);
            Assert.Contains("Label \"Anna Bianchi\"", Screen);
        }

        [Fact]
        public void J41_J42_RunsARoomCommandAndCallsAConferenceRoom()
        {
            Now("R1", "Kick-off");
            StartSignedIn();
            TapArea("Kick-off");
            TapArea("Comandi sala");
            Tap("Accendi luci");
            Assert.Contains("Command Execution completed.", Screen);
            Answer("OK");
            Do("back");
            TapArea("Chiamata in conferenza");
            // The conference page lists the address shown for the room; tapping another room
            // places the call.
            Assert.Contains("10.20.0.15", Screen);
            Tap("Sala Puccini");
            Assert.Contains("Call Conferance Execution completed.", Screen);
            // The store log records the command as the resource id followed by the command code,
            // and the call as source -> target.
            Assert.Contains(Server.Store.Log, l => l.EndsWith("R1 LIGHT_ON"));
            Assert.Contains(Server.Store.Log, l => l.Contains("call R1 -> R3"));
        }
    }
}
