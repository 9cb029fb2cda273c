/*
 * Represents a resource in a list, with server fields as strings and unserialized client state for
 * favourites, proximity and beacon signal strength. Computed properties derive the displayed name,
 * capacity visibility, icon file name and pool flag.
 */
using System;
using System.Runtime.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BriroVan.Models
{
    public class ResourceItemList
    {
        // tutti gli elementi che descrivono la risorsa
        // da definire in base alla struttura del result set delle risorse

        public string RESOURCEID                      { get; set; }
        public string COMPANYID                       { get; set; }
        public string NODE_ID                         { get; set; }

        public string RESOURCENAME                    { get; set; }
        public string ROOMTYPE                        { get; set; }
        public string RESOURCE_LOCATION               { get; set; }
        public string DESCRIPTION                     { get; set; }
        public string RESOURCES_CLASS                 { get; set; }

        public string CAPACITY_MAX                    { get; set; }
        public string RESOURCE_KIND                   { get; set; }
        public string RESOURCE_KIND_DES               { get; set; }

        public string BTH_TEXT                        { get; set; }

        public string ICON_KEY { get; set; }

        // property di supporto       

        [IgnoreDataMember]
        public bool IsFavourite { get; set; }

        /// <summary>
        /// When set, RESOURCENAME_TEMP appends the near marker.
        /// </summary>
        [IgnoreDataMember]
        public bool IsNear { get; set; }

        /// <summary>
        /// For example "12" shows, while "0", "012", null and empty all hide.
        /// </summary>
        [IgnoreDataMember]
        public bool IsVisible_CAPACITY { get { return !string.IsNullOrEmpty(CAPACITY_MAX) && !CAPACITY_MAX.StartsWith("0"); } }

        [IgnoreDataMember]
        public string RESOURCENAME_TEMP
        {
            get
            {
                // "Room A" with IsNear true reads "Room A[*]"; a null RESOURCENAME yields "[*]" or
                // an empty string.
                return RESOURCENAME + (IsNear ? "[*]" : ""); ;
            }
        }

        // valore del beacon
        [IgnoreDataMember]
        public int BTH_Rssi { get; set; }

        // costruzione icona dato il ccurren icon key / color
        [IgnoreDataMember]
        public string RESOURCE_ICON
        {
            get
            {
                // Same rule as ResourceFindItem: every "type-" is removed and "grey.png" appended.
                return ICON_KEY?.Replace("type-", "") + "grey.png";
            }
        }

        [IgnoreDataMember]
        public bool isPool
        {
            get
            {
                // Exact, case-sensitive match on "L".
                return ROOMTYPE == "L";
            }
        }
    }

}
