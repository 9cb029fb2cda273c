using System;
using DorvaLinCommon.Models;

namespace BriroVan.Models
{
    /// <summary>
    /// Resource type used for the coloured dot in the filter.
    /// </summary>
    public class ResourceTypeItem
    {
        // record per classificazione tipo risorse per pallino in filtro.

        public String RESOURCES_KIND { get; set; }
        public String ROOMTYPE { get; set; }
        public String RESOURCES_CLASS { get; set; }
        public String RESOURCES_ORDER { get; set; }
        public string ICON_KEY { get; set; }
    }
}
