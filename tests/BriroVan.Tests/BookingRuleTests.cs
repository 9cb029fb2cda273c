/*
 * Checks booking rules on a signed-in emulated phone: the visibility flags of BookingItemDetails,
 * the check-in action, saving new and recurring bookings through DataStore, and when
 * EditBookingResponse counts as a success. Async app calls are run synchronously through Run, and
 * their effects are checked against the test server's Store.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BriroVan.Models;
using BriroVan.Services;
using Newtonsoft.Json;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>The rules under J9–J15: booking flags, Actions.CheckIn, DataStore.SaveBooking, EditBookingResponse.</summary>
    public class BookingRuleTests : BookingPhoneTest
    {
        /// <summary>
        /// Blocks on the task so async app calls can be asserted inside a plain synchronous test.
        /// </summary>
        static T Run<T>(Task<T> t) => t.GetAwaiter().GetResult();

        [Fact]
        public void OthersBookingsAndTheServerFlagsHideTheButtons()
        {
            StartSignedIn();
            BookingItemDetails D(string corrente, string owner = Mario) => new BookingItemDetails { FLAG_CORRENTE = corrente, OWNERID = owner };
            var now = D("1");
            // Even on the user's own current booking, server flags set to "0" hide extend, break
            // and domotica.
            now.FLG_EXTEND = now.FLG_BREAK = now.FLG_DOMOTICA = "0";
            Assert.False(now.EXTEND_VISIBLE || now.BREAK_VISIBLE || now.DOMOTICA_VISIBLE);
            var others = D("1", Anna);
            // On another owner's booking extend, break and delete are hidden while conference
            // stays visible, and a user id differing only in case still counts as the user.
            Assert.False(others.EXTEND_VISIBLE || others.BREAK_VISIBLE || D("0", Anna).DELETE_VISIBLE);
            Assert.True(others.CONFERENCE_VISIBLE && new BookingItemDetails { OWNERID = Anna, USERID = Mario.ToUpper() }.IsUserOrOwner);
            // Being near is not enough on its own to show check-in.
            Assert.False(new BookingItemDetails { IsNear = true }.CHECKIN_VISIBLE);
        }

        [Fact]
        public void CheckInAsksFirstUnlessInstantAndFollowsTheServerAnswer()
        {
            Server.Store.Data.Settings.parameters["emulatebeaconlist"] = "*";
            var b = Now("R1", "Kick-off");
            StartSignedIn();
            // From the screen, check-in asks first, and answering No leaves the booking not
            // checked in.
            TapArea("Kick-off");
            Tap("CHECK-IN");
            Assert.Contains("Vuoi effettuare il CHECK-IN di Sala Verdi?", Screen);
            Answer("No");
            Assert.False(b.CheckedIn);

            var item = new BookingItem { UNIQUEID = b.UNIQUEID, RESOURCEID = "R1", FLG_CHECKIN = "1" };
            // Called directly without the instant flag, CheckIn returns false and changes nothing;
            // with true it checks in, and a second instant check-in of the same booking returns
            // false.
            Assert.False(Run(Actions.CheckIn(null, item)));
            Assert.False(b.CheckedIn);
            Assert.True(Run(Actions.CheckIn(null, item, true)));
            Assert.True(b.CheckedIn);
            Assert.False(Run(Actions.CheckIn(null, item, true)));
        }

        [Fact]
        public void SaveBookingSendsTheTaskAndRecurrenceByMode()
        {
            StartSignedIn();
            var culture = CultureInfo.CurrentCulture;
            // The item is built under this culture, yet the first saved start must still equal Day
            // once the culture is restored.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");   // a phone on the Buddhist calendar
            var nb = new BookingItem { Mode = BookingItem.MODE_NEW, RESOURCEID = "R1", SUBJECT = "Serie", dtSTARTDATE = Day, dtENDDATE = Day.AddHours(1), Recurrence = JsonConvert.DeserializeObject<RecurrenceData>(Rec) };
            CultureInfo.CurrentCulture = culture;
            Assert.True(Run(DataStore.SaveBooking(null, nb)).Success);
            var series = Server.Store.Bookings.Where(b => b.SUBJECT == "Serie").ToList();
            // The recurrence in Rec expands into three bookings on the server.
            Assert.Equal(3, series.Count);
            Assert.Equal(Day, series[0].Start);

            // MODE_EDIT changes a single occurrence: the item's Recurrence is cleared and only the
            // second booking's subject changes.
            var one = new BookingItem { Mode = BookingItem.MODE_EDIT, UNIQUEID = series[1].UNIQUEID, MASTER_UNIQUEID = series[1].MASTER_UNIQUEID, RESOURCEID = "R1", SUBJECT = "Una", dtSTARTDATE = series[1].Start, dtENDDATE = series[1].End, Recurrence = nb.Recurrence };
            Assert.True(Run(DataStore.SaveBooking(null, one)).Success);
            Assert.Null(one.Recurrence);
            Assert.Equal(new[] { "Serie", "Una", "Serie" }, series.Select(b => b.SUBJECT));

            // MODE_EDIT_RECURRENCE renames every booking that shares the master id.
            one.Mode = BookingItem.MODE_EDIT_RECURRENCE;
            one.SUBJECT = "Tutte";
            Assert.True(Run(DataStore.SaveBooking(null, one)).Success);
            Assert.Equal(new[] { "Tutte", "Tutte", "Tutte" }, Server.Store.Bookings.Where(b => b.MASTER_UNIQUEID == one.MASTER_UNIQUEID).Select(b => b.SUBJECT));
        }

        [Fact]
        public void EditBookingResponseIsASuccessOnlyForANestedOkWithoutError()
        {
            StartApp();
            RestAPIResult Reply(string body) => new RestAPIResult { Status = HttpStatusCode.OK, Value = body };
            // Neither a flat "OK" nor a nested "OK" carrying an error member, even an empty one,
            // counts as a success.
            Assert.False(RestAPI.DeserializeResult<EditBookingResponse>(Reply("[{\"response\":\"OK\"}]")).Success);
            Assert.False(RestAPI.DeserializeResult<EditBookingResponse>(Reply("[{\"response\":{\"response\":\"OK\",\"error\":\"\"}}]")).Success);
        }
    }
}
