/*
 * Describes how a booking repeats: the mode and its interval, the month and year options, the week
 * days packed in a byte, and an end rule given by a count or a date.
 */
using System;

namespace BriroVan.Models
{
    public class RecurrenceData
    {
        // none, daily, weekly, monthly, yearly
        public string Repeat { get; set; }
        public string Month { get; set; }
        public string Month2 { get; set; }
        public string YearMode { get; set; }
        public string YearDay { get; set; }
        public string YearMonth { get; set; }
        public byte WeekDays { get; set; }
        public int RepeatEvery { get; set; }
        public string Ends { get; set; }
        public int EndsAfter { get; set; }
        public DateTime EndsOn { get; set; }
    }
}
