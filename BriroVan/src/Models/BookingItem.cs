/*
 * Models one booking of a resource as exchanged with the server. Start and end travel as
 * yyyyMMddHHmmss strings, and every typed, date-only and time-of-day property reads and writes
 * through those strings. Date or time edits go through SetStartDate and SetEndDate, which rebuild
 * the full timestamp and raise change notifications for all of its views. Mode selects which of
 * the read, new and edit flags hold. ShowDate compares against one static LastDate shared by all
 * instances, so Reset must run before a list is evaluated from its top, or the first row can lose
 * its date header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Xamarin.Forms;
using DorvaLinCommon.Models;

namespace BriroVan.Models
{
    public class BookingItem : BaseModel, ICloneable
    {
        /// <summary>
        /// Values for Mode; IsEdit is true for both MODE_EDIT and MODE_EDIT_RECURRENCE, while
        /// IsEditRecurr picks out only the latter.
        /// </summary>
        public const int MODE_READ = 0;
        public const int MODE_NEW = 1;
        public const int MODE_EDIT = 2;
        public const int MODE_EDIT_RECURRENCE = 3;

        public string RESOURCEID { get; set; }
        public string COMPANYID { get; set; }
        public string UNIQUEID { get; set; }
        public string RESOURCENAME { get; set; }
        public string ROOMTYPE { get; set; }
        public string PIN { get; set; }
        [IgnoreDataMember]
        public bool PIN_VISIBLE { get { return !string.IsNullOrEmpty(PIN); } }
        public int FLG_PIN_MAIL { get; set; }
        public string FLG_CONFIRM_STATUS { get; set; }

        public string STARTDATE { get; set; }
        public string ENDDATE { get; set; }
        /// <summary>
        /// Parses STARTDATE as exactly 14 digits in the invariant culture. A null or malformed
        /// string yields DateTime.Now instead of throwing, so a bad value reads as the current
        /// moment and changes on every read. The setter writes the same format back, keeping whole
        /// seconds and dropping fractions.
        /// </summary>
        public DateTime dtSTARTDATE
        {
            get
            {
                if (STARTDATE == null || !DateTime.TryParseExact(STARTDATE, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                    return DateTime.Now;
                return dt;
            }
            set
            {
                STARTDATE = value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                OnPropertyChanged("dtSTARTDATE");
            }
        }
        /// <summary>
        /// Same parsing, fallback and formatting as dtSTARTDATE, applied to ENDDATE.
        /// </summary>
        public DateTime dtENDDATE
        {
            get
            {
                if (ENDDATE == null || !DateTime.TryParseExact(ENDDATE, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                    return DateTime.Now;
                return dt;
            }
            set
            {
                ENDDATE = value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                OnPropertyChanged("dtENDDATE");
            }
        }

        /// <summary>
        /// Setting the date keeps the current time of day by passing StartTime along; StartTime is
        /// read before SetStartDate replaces the timestamp.
        /// </summary>
        [IgnoreDataMember]
        public DateTime StartDateOnly
        {
            get
            {
                return dtSTARTDATE.Date;
            }
            set
            {
                SetStartDate(value, StartTime);
            }
        }
        [IgnoreDataMember]
        public DateTime EndDateOnly
        {
            get
            {
                return dtENDDATE.Date;
            }
            set
            {
                SetEndDate(value, EndTime);
            }
        }
        /// <summary>
        /// Time of day as the offset from midnight, for example 570 minutes for 09:30; setting it
        /// keeps the current date.
        /// </summary>
        [IgnoreDataMember]
        public TimeSpan StartTime
        {
            get
            {
                return dtSTARTDATE - dtSTARTDATE.Date;
            }
            set
            {
                SetStartDate(dtSTARTDATE, value);
            }
        }
        [IgnoreDataMember]
        public TimeSpan EndTime
        {
            get
            {
                return dtENDDATE - dtENDDATE.Date;
            }
            set
            {
                SetEndDate(dtENDDATE, value);
            }
        }

        public string FLAG_CORRENTE { get; set; }
        public string EVENT_EMAIL { get; set; }
        public string USERID { get; set; }
        public string USER_DESC { get; set; }
        public string OWNERID { get; set; }
        public string OWNER_ATENDEE { get; set; }
        public string RESOURCE_LOCATION { get; set; }
        public string LIVELLO_ACCESSO { get; set; }
        public string CHECK_IN_STATUS { get; set; }
        public string BTH_UUID { get; set; }
        public string BTH_TEXT { get; set; }

        /// <summary>
        /// Any FLG_VIDEO other than "0", including null or "2", reads as true; writing stores only
        /// "1" or "0".
        /// </summary>
        [IgnoreDataMember]
        public bool FLG_VIDEO_BOOL
        {
            get
            {
                return FLG_VIDEO != "0";
            }
            set
            {
                FLG_VIDEO = value ? "1" : "0";
            }
        }
        public string ICON_KEY { get; set; }
        public string IMAGE_KEY { get; set; }
        public string RESOURCES_KIND { get; set; }
        public int PARTICIPANTS { get; set; }
        public string SUBJECT { get; set; } = "";
        public string DESCRIPTION { get; set; } = "";
        public string Message { get; set; }
        public string POOL { get; set; }
        public int? NODE_POOL { get; set; }
        public string NODEID { get; set; }
        /// <summary>
        /// Alias over the same NODEID value, so the two names always agree; Clone assigns both, and
        /// the second assignment rewrites the value the first one set.
        /// </summary>
        public string NODE_ID { get { return NODEID; } set { NODEID = value; } }
        public string RESOURCE_CLASS { get; set; }
        public string FLG_CHECKIN { get; set; } = "0";
        public string FLG_VIDEO { get; set; } = "0";
        public string MASTER_UNIQUEID { get; set; }
        public string MASTER_CUSTOM { get; set; }
        public RecurrenceData Recurrence { get; set; }
        public List<BookingResourceItem> resources { get; set; }

        /// <summary>
        /// Evaluated on every read, so bindings see the current moment rather than a stored value.
        /// </summary>
        [IgnoreDataMember]
        public DateTime TODAY
        {
            get
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// The IsNear setter also raises CHECKIN_VISIBLE because that property is computed from
        /// IsNear and has no backing field of its own.
        /// </summary>
        bool isNear;
        [IgnoreDataMember]
        public bool IsNear { get { return isNear; } set { SetProperty(ref isNear, value); OnPropertyChanged(nameof(CHECKIN_VISIBLE)); } }
        [IgnoreDataMember]
        public bool FLGVIDEO_VISIBLE { get; set; }
        [IgnoreDataMember]
        public bool CHECKIN_VISIBLE
        {
            get
            {
                return FLG_CHECKIN != "0" && IsNear;
            }
        }

        /// <summary>
        /// Reading this has a side effect: it returns true only when the start date differs from
        /// the date recorded by the previous read on any instance, then records the new date. After
        /// Reset, items on days D, D, E give true, false, true, and reading one item twice gives
        /// true then false, so it must be read once per row in list order.
        /// </summary>
        [IgnoreDataMember]
        public bool ShowDate
        {
            get
            {
                if (LastDate == dtSTARTDATE.Date)
                    return false;
                LastDate = dtSTARTDATE.Date;
                return true;
            }
        }
        /// <summary>
        /// Strips "type-" and appends "grey.png", so an ICON_KEY of "type-desk" gives
        /// "deskgrey.png"; a null key gives just "grey.png" because null concatenates as empty.
        /// </summary>
        [IgnoreDataMember]
        public string RESOURCE_ICON
        {
            get
            {
                return ICON_KEY?.Replace("type-", "") + "grey.png";
            }
        }
        /// <summary>
        /// IsPool and IsNotPool are exact complements; a null ROOMTYPE counts as not a pool.
        /// </summary>
        [IgnoreDataMember]
        public bool IsPool
        {
            get { return ROOMTYPE == "L"; }
        }
        [IgnoreDataMember]
        public bool IsNotPool
        {
            get { return ROOMTYPE != "L"; }
        }
        [IgnoreDataMember]
        public bool IsPark
        {
            get { return RESOURCES_KIND == "PARK"; }
        }
        /// <summary>
        /// Rebuilds the start from midnight of date plus the time's total minutes. TotalMinutes is
        /// fractional, so seconds survive, and a time of 25 hours rolls into the next day at 01:00.
        /// The three notifications refresh every view of the start timestamp.
        /// </summary>
        public void SetStartDate(DateTime date, TimeSpan time)
        {
            dtSTARTDATE = date.Date.AddMinutes(time.TotalMinutes);
            OnPropertyChanged("dtSTARTDATE");
            OnPropertyChanged("StartTime");
            OnPropertyChanged("StartDateOnly");
        }
        /// <summary>
        /// Mirror of SetStartDate for the end timestamp and its views.
        /// </summary>
        public void SetEndDate(DateTime date, TimeSpan time)
        {
            dtENDDATE = date.Date.AddMinutes(time.TotalMinutes);
            OnPropertyChanged("dtENDDATE");
            OnPropertyChanged("EndTime");
            OnPropertyChanged("EndDateOnly");
        }
        /// <summary>
        /// Shared by every BookingItem rather than held per instance; only ShowDate and Reset touch
        /// it.
        /// </summary>
        static DateTime LastDate = DateTime.MinValue;

        public static void Reset()
        {
            LastDate = DateTime.MinValue;
        }

        [IgnoreDataMember]
        public int Mode { get; set; }

        [IgnoreDataMember]
        public bool IsRead { get { return Mode == MODE_READ; } }

        [IgnoreDataMember]
        public bool IsEdit { get { return Mode == MODE_EDIT || Mode == MODE_EDIT_RECURRENCE; } }

        [IgnoreDataMember]
        public bool IsEditRecurr { get { return Mode == MODE_EDIT_RECURRENCE; } }

        [IgnoreDataMember]
        public bool IsNew { get { return Mode == MODE_NEW; } }

        /// <summary>
        /// Read from the global profile on each access, so it reflects whoever is logged in now
        /// rather than anything stored on the booking.
        /// </summary>
        [IgnoreDataMember]
        public string CURRENT_USER_DESC { get { return App.Current.UserProfile.USER; } }

        /// <summary>
        /// FLAG_CORRENTE "1" gives "meetingcurrbar"; any other value, including null, gives
        /// "meetingbar".
        /// </summary>
        [IgnoreDataMember]
        public string COLOR_MEETING { get { return "meeting" + (FLAG_CORRENTE != "1" ? "" : "curr") + "bar"; } }

        /// <summary>
        /// FLAG_CORRENTE "1" selects the first color, and every other value selects the second.
        /// </summary>
        [IgnoreDataMember]
        public Color COLOR_MEETING_STATUS { get { return FLAG_CORRENTE == "1" ? Color.FromHex("e11b22") : Color.FromHex("0083a9"); } }

        /// <summary>
        /// A height of 20 shows the confirmation row only for statuses "2" and "3". The color and
        /// text below take the pending branch only for "3", so "2" and every other status get the
        /// refused ones.
        /// </summary>
        [IgnoreDataMember]
        public int ConfirmStatusRowHeight { get { return FLG_CONFIRM_STATUS == "2" || FLG_CONFIRM_STATUS == "3" ? 20 : 0; } }

        [IgnoreDataMember]
        public Color ConfirmStatusColor { get { return FLG_CONFIRM_STATUS == "3" ? App.Current.PendigMeetingColor : App.Current.RefusedMeetingColor; } }

        [IgnoreDataMember]
        public string ConfirmStatusText { get { return FLG_CONFIRM_STATUS == "3" ? "DA AUTORIZZARE" : "RIFIUTATA"; } }

        [IgnoreDataMember]
        public bool CheckinDone { get { return CHECK_IN_STATUS == "1"; } }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true when either OWNERID or USERID
        /// equals the logged-in user, ignoring case; a null field only fails its own test.
        /// </summary>
        [IgnoreDataMember]
        public bool IsUserOrOwner { get { return OWNERID != null && OWNERID.Equals(App.Current.User, StringComparison.InvariantCultureIgnoreCase) || USERID != null && USERID.Equals(App.Current.User, StringComparison.InvariantCultureIgnoreCase); } }

        /// <summary>
        /// Copies the listed properties one by one into a new item. Properties not assigned here,
        /// such as DESCRIPTION, Recurrence and resources, keep the new instance's defaults. Dates
        /// are copied through dtENDDATE and dtSTARTDATE, so an unparsable original string is copied
        /// as the current time.
        /// </summary>
        public object Clone()
        {
            return new BookingItem()
            {
                BTH_TEXT = BTH_TEXT,
                IsNear = IsNear,
                COMPANYID = COMPANYID,
                CurrentUser = CurrentUser,
                dtENDDATE = dtENDDATE,
                dtSTARTDATE = dtSTARTDATE,
                EVENT_EMAIL = EVENT_EMAIL,
                FLAG_CORRENTE = FLAG_CORRENTE,
                FLGVIDEO_VISIBLE = FLGVIDEO_VISIBLE,
                FLG_CHECKIN = FLG_CHECKIN,
                CHECK_IN_STATUS = CHECK_IN_STATUS,
                FLG_CONFIRM_STATUS = FLG_CONFIRM_STATUS,
                FLG_PIN_MAIL = FLG_PIN_MAIL,
                FLG_VIDEO = FLG_VIDEO,
                ICON_KEY = ICON_KEY,
                IMAGE_KEY = IMAGE_KEY,
                LIVELLO_ACCESSO = LIVELLO_ACCESSO,
                Message = Message,
                Mode = Mode,
                NODEID = NODEID,
                NODE_ID = NODE_ID,
                NODE_POOL = NODE_POOL,
                OWNERID = OWNERID,
                OWNER_ATENDEE = OWNER_ATENDEE,
                PARTICIPANTS = PARTICIPANTS,
                PIN = PIN,
                POOL = POOL,
                RESOURCEID = RESOURCEID,
                RESOURCENAME = RESOURCENAME,
                RESOURCE_CLASS = RESOURCE_CLASS,
                RESOURCE_LOCATION = RESOURCE_LOCATION,
                ROOMTYPE = ROOMTYPE,
                SUBJECT = SUBJECT,
                Title = Title,
                UNIQUEID = UNIQUEID,
                USERID = USERID,
            };
        }
    }
}
