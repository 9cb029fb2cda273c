namespace BriroVan.Models
{
    // rappresenta uno spaio di conferenza presente in una sala prenotabile
    public class ConferenceItem
    {
        /// <summary>
        /// Room-side endpoint for a conference call, listed per bookable resource.
        /// </summary>
        public string RESOURCEID                { get; set; }
        public string UNIQUEID                  { get; set; }
        public string ENDPOINT_IPORSIPADDRESS   { get; set; }
        public string RESOURCENAME              { get; set; }
        public string RESOURCE_LOCATION         { get; set; }
    }
}
