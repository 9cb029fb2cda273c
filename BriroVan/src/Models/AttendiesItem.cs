/*
 * Carries one meeting attendee's name, email and SIP address, with a ShowTick display flag that
 * defaults to true and is not serialized.
 */
using System.Runtime.Serialization;

namespace BriroVan.Models
{
    public class AttendiesItem
    {
        public string FULLNAME { get; set; }
        public string EMAIL { get; set; }
        public string SIPADDRESS { get; set; }

        [IgnoreDataMember]
        public bool ShowTick { get; set; } = true;
    }
}
