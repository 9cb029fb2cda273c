/*
 * Extends BookingItem with the extra fields of a booking shown in detail, plus computed flags that
 * decide which actions the detail screen offers. The privacy settings are stored as int fields,
 * and bool helpers marked IgnoreDataMember read and write them as 1 or 0. Each action flag checks
 * FLAG_CORRENTE from the base class, equal to "1" or not, against a per-action FLG_ string. For
 * delete, extend and break it also checks the base IsUserOrOwner. Clone builds a new instance by
 * assigning a fixed list of base and local properties one by one.
 */
using System;
using System.Runtime.Serialization;

namespace BriroVan.Models
{
    // Questo oggetto eredita tutte le proprietà presenti in BookingItem ed aggiunge proprietà idonee a descrivere l'oggetto booking da visualizzare in dettaglio e operabile tramite azioni dirette
    public class BookingItemDetails : BookingItem, ICloneable
    {
        /// <summary>
        /// Read and written through OWNERPRIVATE: 1 reads as true, any other value such as 2 reads
        /// as false, and setting the bool stores only 1 or 0.
        /// </summary>
        public int    PRIVATE_OWNER            { get; set; }
        // Helper proprietà private owner
        [IgnoreDataMember]
        public bool OWNERPRIVATE { get { return PRIVATE_OWNER == 1; } set { PRIVATE_OWNER = value ? 1 : 0; } }

        public string OWNER_USER               { get; set; }

        /// <summary>
        /// Same int-to-bool mapping as PRIVATE_OWNER, exposed through SUBJECTPRIVATE.
        /// </summary>
        public int    PRIVATE_SUBJECT      { get; set; }
        // Helper proprietà private subject
        [IgnoreDataMember]
        public bool SUBJECTPRIVATE { get { return PRIVATE_SUBJECT == 1; } set { PRIVATE_SUBJECT = value ? 1 : 0; } }
        
        public string RESOURCE_OULOCATION      { get; set; }
        public string CONFIRM_USERID           { get; set; }

        public string CHECK_IN                 { get; set; }
        public string CHECK_IN_DATA            { get; set; }

        /// <summary>
        /// True only for an exact "C"; null or a lowercase "c" give false.
        /// </summary>
        public bool   FLGATTENDEES_VISIBLE     { get { return RESOURCE_CLASS == "C"; } } 

        /// <summary>
        /// The visibility properties below compare these flags only with "0", so null, empty or any
        /// other text leaves the action allowed.
        /// </summary>
        public string FLG_DELETE               { get; set; }
        public string FLG_BREAK                { get; set; }
        public string FLG_EXTEND               { get; set; }
        public string FLG_CONFERENCE           { get; set; }
        public string FLG_DOMOTICA              { get; set; }

        /// <summary>
        /// Delete needs FLAG_CORRENTE other than "1", which includes null; for example
        /// FLAG_CORRENTE "0", FLG_DELETE null and IsUserOrOwner true gives true.
        /// </summary>
        [IgnoreDataMember]
        public bool DELETE_VISIBLE { get { return (FLAG_CORRENTE != "1" && FLG_DELETE != "0" && IsUserOrOwner) ; ; } }
        /// <summary>
        /// Extend and break require FLAG_CORRENTE to be exactly "1" and delete requires anything
        /// else, so neither can ever show together with delete.
        /// </summary>
        [IgnoreDataMember]
        public bool EXTEND_VISIBLE { get { return (FLAG_CORRENTE == "1" && FLG_EXTEND != "0" && IsUserOrOwner); } }
        [IgnoreDataMember]
        public bool BREAK_VISIBLE  { get { return (FLAG_CORRENTE == "1" && FLG_BREAK != "0" && IsUserOrOwner); } }
        [IgnoreDataMember]
        public bool EDIT_VISIBLE { get { return DELETE_VISIBLE; } } // Il modifica booking sarà visibile quando visualizzabile il cancella booking
        /// <summary>
        /// Domotica and conference skip the IsUserOrOwner check, so they show for any viewer once
        /// FLAG_CORRENTE is "1" and the flag is not "0".
        /// </summary>
        [IgnoreDataMember]
        public bool DOMOTICA_VISIBLE { get { return (FLAG_CORRENTE == "1" && FLG_DOMOTICA != "0"); } }
        [IgnoreDataMember]
        public bool CONFERENCE_VISIBLE      { get { return (FLAG_CORRENTE == "1" && FLG_CONFERENCE != "0"); } }

        // Property di supporto per semplificare l'abilitazione o meno di UI elements
        // visualizzazione della parte utente / owner della prenotazione con grafica griglia
        [IgnoreDataMember]
        public bool USER_VISIBLE  { get { return (OWNERID?.ToLower() != USERID?.ToLower()); } }
        // visualizzazione tag di check in effettuato - abilitazione pulsante di modifica check in
        [IgnoreDataMember]
        public bool OTHERPEOPLE_VISIBLE { get { return FLG_CHECKIN != "0" || this.CheckinDone ; } }
        
        /// <summary>
        /// Filled by the caller, kept out of serialization and not copied by Clone.
        /// </summary>
        [IgnoreDataMember]
        public string BOOKINGDETAIL_BUTTON_DELETE_LABEL { get; set; }
        
        /// <summary>
        /// Turns the base FLG_VIDEO_BOOL into display text.
        /// </summary>
        [IgnoreDataMember]
        public string   FLG_VIDEO_TXT { get { return FLG_VIDEO_BOOL ? "Sì" : "No"; } }
    


        /// <summary>
        /// Returns object to satisfy ICloneable, so the result needs a cast back to
        /// BookingItemDetails before its members can be used.
        /// </summary>
        public object Clone()
        {
            // Only the properties listed here carry over. Reference values are assigned, not
            // duplicated, so both objects share them, and the computed flags recompute from the
            // copied fields.
            return new BookingItemDetails()
            {
                BTH_TEXT = this.BTH_TEXT,
                IsNear = this.IsNear,
                COMPANYID = this.COMPANYID,
                CurrentUser = this.CurrentUser,
                dtENDDATE = this.dtENDDATE,
                dtSTARTDATE = this.dtSTARTDATE,
                EVENT_EMAIL = this.EVENT_EMAIL,
                FLAG_CORRENTE = this.FLAG_CORRENTE,
                FLGVIDEO_VISIBLE = this.FLGVIDEO_VISIBLE,
                FLG_CHECKIN = this.FLG_CHECKIN,
                FLG_CONFIRM_STATUS = this.FLG_CONFIRM_STATUS,
                FLG_PIN_MAIL = this.FLG_PIN_MAIL,
                FLG_VIDEO = this.FLG_VIDEO,
                ICON_KEY = this.ICON_KEY,
                IMAGE_KEY = this.IMAGE_KEY,
                LIVELLO_ACCESSO = this.LIVELLO_ACCESSO,
                Message = this.Message,
                Mode = this.Mode,
                NODEID = this.NODEID,
                NODE_ID = this.NODE_ID,
                NODE_POOL = this.NODE_POOL,
                OWNERID = this.OWNERID,
                OWNER_ATENDEE = this.OWNER_ATENDEE,
                PARTICIPANTS = this.PARTICIPANTS,
                PIN = this.PIN,
                POOL = this.POOL,
                RESOURCEID = this.RESOURCEID,
                RESOURCENAME = this.RESOURCENAME,
                RESOURCE_CLASS = this.RESOURCE_CLASS,
                RESOURCE_LOCATION = this.RESOURCE_LOCATION,
                ROOMTYPE = this.ROOMTYPE,
                SUBJECT = this.SUBJECT,
                Title = this.Title,
                UNIQUEID = this.UNIQUEID,
                USERID = this.USERID,
                PRIVATE_OWNER = this.PRIVATE_OWNER,
                PRIVATE_SUBJECT = this.PRIVATE_SUBJECT,
                OWNER_USER = this.OWNER_USER,
                RESOURCE_OULOCATION = this.RESOURCE_OULOCATION,
                CONFIRM_USERID = this.CONFIRM_USERID,
                CHECK_IN = this.CHECK_IN,
                CHECK_IN_DATA = this.CHECK_IN_DATA,
                CHECK_IN_STATUS = this.CHECK_IN_STATUS,
                FLG_DELETE = this.FLG_DELETE,
                FLG_BREAK = this.FLG_BREAK,
                FLG_EXTEND = this.FLG_EXTEND,
                FLG_CONFERENCE = this.FLG_CONFERENCE,
                FLG_DOMOTICA = this.FLG_DOMOTICA
            };
        }
    }
}
