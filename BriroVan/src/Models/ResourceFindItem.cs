/*
 * Describes one resource from a search result, with its server fields kept as strings. It derives
 * display values from them: the occupancy colour from OVERLAP, capacity visibility, the icon file
 * name, a pool flag and the last bookable date. Capacity shows only when CAPACITY_MAX is non-empty
 * and does not start with "0".
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BriroVan.Models
{
    public class ResourceFindItem
    {
        // tutti gli elementi che descrivono la risorsa
        // da definire in base alla struttura del result set delle risorse
        public string RESOURCEID                      { get; set; }
        public string COMPANYID                       { get; set; }
        public string RESOURCENAME                    { get; set; }
        public string OULOCATION                      { get; set; }        
        public string RESOURCE_KIND                   { get; set; }
        public string CAPACITY_MAX                    { get; set; }
        public string IMAGE_KEY                       { get; set; }
        public string MAP_KEY                         { get; set; }
        public string OVERLAP                         { get; set; }
        public bool   IsEnabled_BOOK { get; set; }
        public string NODE_ID                         { get; set; }        
        public string ROOMTYPE                        { get; set; }
        public string RESOURCE_CLASS                  { get; set; }
        public string ICON_KEY                        { get; set; }
        public string MAX_BOOKING_DATE                { get; set; }


        // property di supporto calcolate
        // colore de pallino occupazione blu o rosso
        [IgnoreDataMember]
        public string COLOR_MEETING { get { return OVERLAP == "x" ? "curr" : ""; } }

        /// <summary>
        /// Only a lowercase "x" counts as overlapping; null or any other value gets the second
        /// colour, just as COLOR_MEETING then returns "".
        /// </summary>
        [IgnoreDataMember]
        public Color COLOR_MEETING_STATUS { get { return OVERLAP == "x" ? Color.FromHex("e11b22") : Color.FromHex("0083a9"); } }

        // abilitazione alla visualizzazione della capienza se presente un valore numerico calcolato
        [IgnoreDataMember]
        public bool IsVisible_CAPACITY { get { return !string.IsNullOrEmpty(CAPACITY_MAX) && !CAPACITY_MAX.StartsWith("0"); } }
        [IgnoreDataMember]
        public bool IsPool { get { return ROOMTYPE == "L"; } }

        // costruzione icona dato il ccurren icon key / color
        [IgnoreDataMember]
        public string RESOURCE_ICON {
            get {
                // Removes every "type-" and appends "grey.png", so "type-room" becomes
                // "roomgrey.png"; a null ICON_KEY yields "grey.png".
                return ICON_KEY?.Replace("type-", "") + "grey.png";
            }
        }

        [IgnoreDataMember]
        public DateTime DT_MAX_BOOKING
        {
            get
            {
                // A set value must match yyyyMMddHHmmss or ParseExact throws FormatException.
                if (!string.IsNullOrEmpty(MAX_BOOKING_DATE))
                    return DateTime.ParseExact(MAX_BOOKING_DATE, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                // With no date set, DateTime.MaxValue means no limit, since every other date
                // compares earlier.
                return DateTime.MaxValue;
            }
        }

        [IgnoreDataMember]
        public bool HasMaxBookingDate { get { return !String.IsNullOrEmpty(MAX_BOOKING_DATE); } }
    }
}
