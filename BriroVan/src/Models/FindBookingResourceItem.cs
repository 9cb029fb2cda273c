/*
 * Holds the criteria and results of a resource search, keeping start and end as separate date and
 * time values that go through BaseModel's SetProperty. StartDateTime and EndDateTime join each
 * pair into one DateTime and split a DateTime back into the pair.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using BriroVan.Resx;
using DorvaLinCommon.Models;

namespace BriroVan.Models
{
    public class FindBookingResourceItem : BaseModel
    {
        DateTime startdate;
        public DateTime STARTDATE { get { return startdate; } set { SetProperty(ref startdate, value); } }

        TimeSpan starttime;
        public TimeSpan STARTTIME { get { return starttime; } set { SetProperty(ref starttime, value); } }
        DateTime enddate;
        public DateTime ENDDATE { get { return enddate; } set { SetProperty(ref enddate, value); } }
        TimeSpan endtime;
        public TimeSpan ENDTIME { get { return endtime; } set { SetProperty(ref endtime, value); } }
        public string LOCATION_DESC { get; set; }

        public string[] LOCATION_ID { get; set; }
        public bool RESOURCE_AVAILABLE { get; set; }


        public ObservableCollection<string> LIST_CAPACITY { get; set; }

        public string CAPACITY { get; set; }
        
        public string SERVICES { get; set; }

        public string RESOURCE_KIND { get; set; }

        public string ROOMTYPE { get; set; }

        public string RESOURCE_CLASS { get; set; }

        public string RESOURCE_ID { get; set; }

        public string NODE_ID { get; set; }

        /// <summary>
        /// The pool and parking checks are exact, case-sensitive matches on "L" and "PARK".
        /// </summary>
        [IgnoreDataMember]
        public bool IsPool { get { return ROOMTYPE == "L"; } }
        [IgnoreDataMember]
        public bool IsPark { get { return RESOURCE_KIND == "PARK"; } }
        /// <summary>
        /// Adds the time's minutes to the date: a midnight STARTDATE with STARTTIME 09:30 gives 570
        /// minutes, so 09:30 that day. Setting the value assigns Date and TimeOfDay through both
        /// setters.
        /// </summary>
        [IgnoreDataMember]
        public DateTime StartDateTime { get { return STARTDATE.AddMinutes(STARTTIME.TotalMinutes); } set { STARTDATE = value.Date; STARTTIME = value.TimeOfDay; } }
        [IgnoreDataMember]
        public DateTime EndDateTime { get { return ENDDATE.AddMinutes(ENDTIME.TotalMinutes); } set { ENDDATE = value.Date; ENDTIME = value.TimeOfDay; } }
    }
}
