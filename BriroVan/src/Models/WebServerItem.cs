namespace BriroVan.Models
{
    /// <summary>
    /// Server address of the WebServer page, and the reply of initialize/getapiversion.
    /// </summary>
    public class WebServerItem
    {
        public string NameWebServer { get; set; }

        public string apiversion { get; set; }

        public bool hasparameters { get; set; }

        /// <summary>
        /// Impostazioni inviate dal server; ogni valore nullo lascia quella locale.
        /// </summary>
        public Parameters parameters { get; set; }

        public class Parameters
        {
            public string spblogo { get; set; }
            public bool? usebeacons { get; set; }
            public string emulatebeaconlist { get; set; }
            public string beaconuuid { get; set; }
            public string beaconfilter { get; set; }
            public int? beaconmaxrssi { get; set; }
            public int? beaconmaxblindtime { get; set; }
            public string css { get; set; }
            public string pendingmeetingcolor { get; set; }
            public string refusedmeetingcolor { get; set; }
            public string advancedparameters { get; set; }
        }

        // Record di custom parameter per traduzione testi MULTILANGUAGE
        public string WEBSERVER_FIELD_NAMEWEBSERVER_PLACEHOLDER { get; set; }
        public string WEBSERVER_BUTTON_CONNECT_LABEL { get; set; }
    }
}
