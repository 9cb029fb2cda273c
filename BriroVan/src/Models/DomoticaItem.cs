namespace BriroVan.Models
{
    // rappresenta un comando domotico presente in una sala prenotabile
    public class DomoticaItem
    {
        /// <summary>
        /// A single home-automation command that a room offers.
        /// </summary>
        public string CMD_ID                { get; set; }
        public string CMD_NAME              { get; set; }
    }
}
