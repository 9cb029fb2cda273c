/*
 * Carries the reply to a booking edit; Success needs response exactly "OK" and a null error.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace BriroVan.Models
{
    public class EditBookingResponse
    {
        public string Start;
        public string End;
        public string response;
        public string error;

        [IgnoreDataMember]
        public bool Success { get { return (this.response == "OK" && this.error == null); } }

        /// <summary>
        /// Start must be yyyyMMddHHmmss; null yields null, while an empty or differently shaped
        /// string makes ParseExact throw FormatException.
        /// </summary>
        [IgnoreDataMember]
        public DateTime? StartDate { get { return this.Start == null ? (DateTime?)null : DateTime.ParseExact(this.Start, "yyyyMMddHHmmss", CultureInfo.InvariantCulture); } }

        [IgnoreDataMember]
        public DateTime? EndDate { get { return this.End == null ? (DateTime?)null : DateTime.ParseExact(this.End, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);     } }

    }
}
