/**
 * Rappresenta lo stato di una fascia prenotabile in associazione a TT 
 * **/

using System;
using System.Globalization;
using System.Runtime.Serialization;
using Shiny;
using BriroVan.ViewModels;
using Xamarin.Forms;
using DorvaLinCommon.Models;

namespace BriroVan.Models
{
    /// <summary>
    /// Occupancy state of one bookable time band, together with beacon proximity for check-in.
    /// </summary>
    public class PoolTimeSlot : BaseModel
    {
        public int POOLID               { get; set; }
        public string DESCRIPTION       { get; set; }
        public string HSTART            { get; set; }
        public string HEND              { get; set; }
        public int    CAPACITY          { get; set; }
        public int    USED              { get; set; }
        public int    ISPAST            { get; set; }
        public int    USERALREADYBOOKED { get; set; }
        public string BTH_TEXT          { get; set; }

        bool inrange;
        [IgnoreDataMember]
        public bool INRANGE { get { return inrange || App.Current.EmulateAllBeacons; } set { SetProperty(ref inrange, value); OnPropertyChanged(nameof(ENABLEDIN)); OnPropertyChanged(nameof(ENABLEDOUT)); OnPropertyChanged(nameof(IMGCIRCLE)); OnPropertyChanged(nameof(IMGCIRCLEPARK)); } }

        [IgnoreDataMember]
        public TimeSpan Start => TimeSpan.Parse(HSTART, CultureInfo.InvariantCulture);
        [IgnoreDataMember]
        public TimeSpan End => TimeSpan.Parse(HEND, CultureInfo.InvariantCulture);

        [IgnoreDataMember]
        public bool IsPast => ISPAST == 1;

        /// <summary>
        /// Data della prenotazione.
        /// </summary>
        [IgnoreDataMember]
        public DateTime Date { get; set; }

        [IgnoreDataMember]
        public DateTime DateStart { get { return Date.AddMinutes(Start.TotalMinutes); } }

        [IgnoreDataMember]
        public DateTime DateEnd { get { return Date.AddMinutes(End.TotalMinutes); } }

        // property calcolata del numero di posti ancora disponibili per la fascia
        [IgnoreDataMember]
        public int AVAILABLE { get { return CAPACITY - USED; } }

        // property calcolata che stabilisce se la fascia è abilitata o meno per operazioni tramite TT
        [IgnoreDataMember]
        public bool ENABLED { get { return ISPAST == 0 && USED < CAPACITY ; } }
        
        // property calcolata che tiene conto delle abilitazioni precedenti + dello stato del checkin serve per abilitare/bloccare l'immagine IN
        [IgnoreDataMember]
        public bool ENABLEDIN { get { return (ENABLED ? (AllowAlreadyBooked ? true :  USERALREADYBOOKED == 0) : false) && INRANGE ; } }

        // property calcolata per abilitare l'immagine OUT solo se l'utente è prenotato o se il pool house prevede più check in contemporanei
        [IgnoreDataMember]
        public bool ENABLEDOUT { get { return (AllowAlreadyBooked || USERALREADYBOOKED != 0) && INRANGE; } }

        // immagine settata in base a check abilitato on/off

        [IgnoreDataMember]
        public string IMGCIRCLE => !ENABLED ? "parkko.png" : "parkgreen1.png";

        // immagine settata in base a check in + check-out abilitati o meno
        [IgnoreDataMember]
        public string IMGCIRCLEPARK => !ENABLEDIN ? "parkko.png" : "parkgreen" + (AVAILABLE < 10 ? "1" : AVAILABLE < 100 ? "2" : "3" )+ ".png";
        
        // immagine di riferimento 
        [IgnoreDataMember]
        public string IMGCIRCLEPARKDARK => "parkdark" + (AVAILABLE < 10 ? "1" : AVAILABLE < 100 ? "2" : "3") + ".png";

        [IgnoreDataMember]
        public Color DESC_COLOR { get { return ISPAST == 1 ? Color.FromHex("A3A4A5") : Color.Black; } }

        [IgnoreDataMember]
        public bool SELECTED { get; set; } = false;

        /// <summary>
        /// Defaults to allowing repeat check-ins; only this assembly can change it.
        /// </summary>
        [IgnoreDataMember]
        public bool AllowAlreadyBooked { get; internal set; } = true;

        [IgnoreDataMember]
        public Shiny.ObservableList<Peripheral> BeaconList { get; } = new Shiny.ObservableList<Peripheral>();
    }
}
