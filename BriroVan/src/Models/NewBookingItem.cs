using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BriroVan.Models
{
    
    // oggetto che rappresenta i dati di input per la creazione di una prenotazione
    public class NewBookingItem
    {
        /// <summary>
        /// Input for creating a booking; the privacy flags are plain bools here, not the 1/0 ints
        /// used on BookingItemDetails.
        /// </summary>
        public string OWNER { get; set; }
        public bool OWNERPRIVATE { get; set; }        

        // logica non ad per identificazione univoca dell'utente
        public string USERID { get; set; }

        public string USER_DESC { get; set; }
        public string OWNER_USER { get; set; }

        public string SUBJECT { get; set; }
        public bool SUBJECTPRIVATE { get; set; }
        public string NOTE { get; set; }
        public DateTime STARTDATE { get; set; }
        public TimeSpan STARTTIME { get; set; }
        public DateTime ENDDATE { get; set; }
        public TimeSpan ENDTIME { get; set; }

        public string FLGVIDEO { get; set; }        // PopUp flag video   
        public bool FLGVIDEO_BOOL { get; set; }      // PopUp + Rooms Detail flag video
        public bool FLGVIDEO_VISIBLE { get; set; }      // Rooms Detail mostra il flag video solo se è tra i servizi della scheda, PopUp sempre visibile
        public bool FLGATTENDEES_VISIBLE { get; set; }  // mostro il data grid dei partecipanti a seconda del tipo di risorsa A - C - L

        /// <summary>
        /// Start and end as strings, kept next to the separate date and time fields.
        /// </summary>
        public string dtStart { get; set; }
        public string dtEnd { get; set; }

        public string POOL { get; set; }
        public string COMPANYID { get; set; }

        // Lista delle sale selezionate 
        public List<BookingResourceItem> resources { get; set; }

    }

    // sale selezionate per la prenotazione
    public class BookingResourceItem
    {
        public string RESOURCEID { get; set; }

        /// <summary>
        /// Both lists start empty, so callers can add to them without a null check.
        /// </summary>
        public List<AttendiesItem> partecipants { get; set; } = new List<AttendiesItem>();

        public List<ServicesItem> services { get; set; } = new List<ServicesItem>();
    }

}
