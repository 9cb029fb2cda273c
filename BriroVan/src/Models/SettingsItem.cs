/*
 * Gathers settings screen values: the remember-login and reset switches, the app and web API
 * version strings, and the selectable languages.
 */
using System;
using System.Collections.Generic;

namespace BriroVan.Models
{
    public class SettingsItem
    {
        public Boolean RememberLogin { get; set; }
        public Boolean Reset { get; set; }

        // Version

        public String AppVersion { get; set; }
        public String WebApiVesrion { get; set; }

        //Language
        public List<LanguageModel> ListLanguage { get; set; }
    }
}
