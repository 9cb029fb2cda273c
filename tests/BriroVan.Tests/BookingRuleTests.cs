using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BriroVan.Models;
using BriroVan.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>The rules under J9–J15: booking dates and flags, Actions.CheckIn, DataStore.SaveBooking, EditBookingResponse.</summary>
    public class BookingRuleTests : BookingPhoneTest
    {
        static T Run<T>(Task<T> t) => t.GetAwaiter().GetResult();

        [Fact]
        public void BookingDatesReadTheWireFormatAndSetOnePartKeepingTheOther()
        {
            var b = new BookingItem { STARTDATE = "20240305093000", ENDDATE = "2024-03-05" };
            Assert.Equal(new DateTime(2024, 3, 5, 9, 30, 0), b.dtSTARTDATE);
            Assert.True((DateTime.Now - b.dtENDDATE).Duration() < TimeSpan.FromSeconds(5));
            b.StartTime = new TimeSpan(14, 15, 0);
            b.StartDateOnly = new DateTime(2024, 3, 7);
            Assert.Equal("20240307141500", b.STARTDATE);
            b.SetEndDate(new DateTime(2024, 3, 7), new TimeSpan(15, 0, 0));
            Assert.Equal(new TimeSpan(15, 0, 0), b.EndTime);
            Assert.Equal("20240307150000", b.ENDDATE);
        }

        [Fact]
        public void FlagsOwnerAndCurrentStateDecideTheBadgeAndTheButtons()
        {
            StartSignedIn();
            BookingItemDetails D(string corrente, string owner = Mario) => new BookingItemDetails { FLAG_CORRENTE = corrente, OWNERID = owner };
            var future = D("0");
            Assert.True(future.DELETE_VISIBLE && future.EDIT_VISIBLE);
            Assert.False(future.EXTEND_VISIBLE || future.BREAK_VISIBLE || future.DOMOTICA_VISIBLE || future.CONFERENCE_VISIBLE);
            Assert.Equal(Color.FromHex("0083a9"), future.COLOR_MEETING_STATUS);
            var now = D("1");
            Assert.True(now.EXTEND_VISIBLE && now.BREAK_VISIBLE && now.DOMOTICA_VISIBLE && now.CONFERENCE_VISIBLE);
            Assert.False(now.DELETE_VISIBLE);
            Assert.Equal(Color.FromHex("e11b22"), now.COLOR_MEETING_STATUS);
            now.FLG_EXTEND = now.FLG_BREAK = now.FLG_DOMOTICA = "0";
            Assert.False(now.EXTEND_VISIBLE || now.BREAK_VISIBLE || now.DOMOTICA_VISIBLE);
            var others = D("1", Anna);
            Assert.False(others.EXTEND_VISIBLE || others.BREAK_VISIBLE || D("0", Anna).DELETE_VISIBLE);
            Assert.True(others.CONFERENCE_VISIBLE && new BookingItemDetails { OWNERID = Anna, USERID = Mario.ToUpper() }.IsUserOrOwner);

            var checkin = new BookingItemDetails { FLG_CHECKIN = "1" };
            var changed = new List<string>();
            checkin.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.False(checkin.CHECKIN_VISIBLE);
            checkin.IsNear = true;
            Assert.True(checkin.CHECKIN_VISIBLE);
            Assert.Contains("CHECKIN_VISIBLE", changed);
            Assert.False(new BookingItemDetails { IsNear = true }.CHECKIN_VISIBLE);

            Assert.Equal(0, new BookingItem { FLG_CONFIRM_STATUS = "1" }.ConfirmStatusRowHeight);
            var pending = new BookingItem { FLG_CONFIRM_STATUS = "3" };
            Assert.Equal((20, "DA AUTORIZZARE", App.Current.PendigMeetingColor), (pending.ConfirmStatusRowHeight, pending.ConfirmStatusText, pending.ConfirmStatusColor));
            var refused = new BookingItem { FLG_CONFIRM_STATUS = "2" };
            Assert.Equal((20, "RIFIUTATA", App.Current.RefusedMeetingColor), (refused.ConfirmStatusRowHeight, refused.ConfirmStatusText, refused.ConfirmStatusColor));
        }

        [Fact]
        public void CheckInAsksFirstUnlessInstantAndFollowsTheServerAnswer()
        {
            var b = Now("R1", "Kick-off");
            StartSignedIn();
            TapArea("Kick-off");
            Tap("CHECK-IN");
            Assert.Contains("Vuoi effettuare il CHECK-IN di Sala Verdi?", Screen);
            Answer("No");
            Assert.False(b.CheckedIn);

            var item = new BookingItem { UNIQUEID = b.UNIQUEID, RESOURCEID = "R1", FLG_CHECKIN = "1" };
            Assert.False(Run(Actions.CheckIn(null, item)));
            Assert.False(b.CheckedIn);
            Assert.True(Run(Actions.CheckIn(null, item, true)));
            Assert.True(b.CheckedIn);
            Assert.False(Run(Actions.CheckIn(null, item, true)));
        }

        [Fact]
        public void SaveBookingSendsTheOwnerTaskAndRecurrenceByMode()
        {
            StartSignedIn();
            var nb = new BookingItem { Mode = BookingItem.MODE_NEW, RESOURCEID = "R1", OWNERID = Anna, SUBJECT = "Serie", dtSTARTDATE = Day, dtENDDATE = Day.AddHours(1), Recurrence = JsonConvert.DeserializeObject<RecurrenceData>(Rec) };
            Assert.True(Run(DataStore.SaveBooking(null, nb)).Success);
            var series = Server.Store.Bookings.Where(b => b.SUBJECT == "Serie").ToList();
            Assert.Equal(3, series.Count);
            Assert.All(series, b => Assert.Equal(Mario, b.OWNERID));

            var one = new BookingItem { Mode = BookingItem.MODE_EDIT, UNIQUEID = series[1].UNIQUEID, MASTER_UNIQUEID = series[1].MASTER_UNIQUEID, RESOURCEID = "R1", SUBJECT = "Una", dtSTARTDATE = series[1].Start, dtENDDATE = series[1].End, Recurrence = nb.Recurrence };
            Assert.True(Run(DataStore.SaveBooking(null, one)).Success);
            Assert.Null(one.Recurrence);
            Assert.Equal(new[] { "Serie", "Una", "Serie" }, series.Select(b => b.SUBJECT));

            one.Mode = BookingItem.MODE_EDIT_RECURRENCE;
            one.SUBJECT = "Tutte";
            Assert.True(Run(DataStore.SaveBooking(null, one)).Success);
            Assert.Equal(new[] { "Tutte", "Tutte", "Tutte" }, Server.Store.Bookings.Where(b => b.MASTER_UNIQUEID == one.MASTER_UNIQUEID).Select(b => b.SUBJECT));
        }

        [Fact]
        public void EditBookingResponseIsASuccessOnlyForANestedOkWithoutError()
        {
            var b = Now("R1", "Kick-off");
            StartSignedIn();
            var ok = Run(DataStore.EditBooking(null, b.UNIQUEID, "30"));
            Assert.True(ok.Success);
            Assert.Equal(b.End, ok.EndDate);
            Book("R1", b.End, b.End.AddHours(1), "Dopo", Anna);
            var refused = Run(DataStore.EditBooking(null, b.UNIQUEID, "30"));
            Assert.False(refused.Success);
            Assert.Equal(("KO", "Risorsa non disponibile nei 30 minuti successivi"), (refused.response, refused.error));
            RestAPIResult Reply(string body) => new RestAPIResult { Status = HttpStatusCode.OK, Value = body };
            Assert.False(RestAPI.DeserializeResult<EditBookingResponse>(Reply("[{\"response\":\"OK\"}]")).Success);
            Assert.False(RestAPI.DeserializeResult<EditBookingResponse>(Reply("[{\"response\":{\"response\":\"OK\",\"error\":\"\"}}]")).Success);
        }
    }
}
