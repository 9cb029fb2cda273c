/*
 * A location tree node whose ChildLocations starts as an empty list. NODE_PATH is kept out of
 * serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using DorvaLinCommon.Models;

namespace BriroVan.Models
{
    public class LocationTreeItem : BaseModel
    {
        public string NODE_ID { get; set; }
        public string NODE_DES { get; set; }
        [IgnoreDataMember]
        public string NODE_PATH { get; set; }

        public List<LocationTreeItem> ChildLocations { get; set; } = new List<LocationTreeItem>();
    }
}
