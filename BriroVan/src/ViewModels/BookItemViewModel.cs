/*
 * Presents one booking for editing. The constructor copies the first resource's participants and
 * services into bindable collections, picks per-platform list row heights and builds the
 * recurrence view model. For pool bookings, LoadTimeSlotsAsync fills PoolTimeSlots for the
 * booking's start day and then raises a change for PoolTimeSlotDescriptions, which turns each slot
 * into a display line. Setting SelectedTimeSlot writes the slot's description, start and end back
 * into BookingItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

using BriroVan.Models;
using BriroVan.Services;
using BriroVan.Helpers;
using BriroVan.Interfaces;

namespace BriroVan.ViewModels
{
    public class BookItemViewModel : DorvaLinCommon.Models.BaseModel
    {
        public BookingItem BookingItem { get; set; }
        public ObservableCollection<AttendiesItem> ItemAttendies { get; set; }
        public ObservableCollection<ServicesItem> ItemServices { get; set; }
        public ObservableCollection<PoolTimeSlot> PoolTimeSlots { get; set; }
        /// <summary>
        /// Starts as a view model built on null and is replaced at the end of the constructor with
        /// one built on the booking.
        /// </summary>
        public RecurrenceDataViewModel Recurrence { get; private set; } = new RecurrenceDataViewModel(null);
        public int listServicesHeightRequest { get; set; }
        public int listAttendiesHeightRequest { get; set; }

        public BookItemViewModel(Page page, BookingItem bookitem)
            : base(page)
        {
            Title = DependencyService.Resolve<ILocalized>().GetString("LISTMYBOOKING_TITLE_PAGE");

            BookingItem = bookitem;

            // Only the first resource is read. With a null or empty resources list, resource is
            // null and both collections below start empty.
            var resource = bookitem.resources?.FirstOrDefault();
            var partecipants = resource?.partecipants;
            if (partecipants == null) partecipants = new List<AttendiesItem>();
            ItemAttendies = new ObservableCollection<AttendiesItem>(partecipants);

            var services = resource?.services;
            if (services == null) services = new List<ServicesItem>();
            ItemServices = new ObservableCollection<ServicesItem>(services);

            // Only pool bookings get a slot collection. PoolTimeSlotDescriptions returns null for
            // the others before it reads PoolTimeSlots.
            if (bookitem.IsPool)
            {
                PoolTimeSlots = new ObservableCollection<PoolTimeSlot>();
            }

            // Heights are set only for iOS and Android; on any other platform both stay 0.
            if (Device.RuntimePlatform == Device.iOS)
            {
                listServicesHeightRequest = 30;
                listAttendiesHeightRequest = 30;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                listServicesHeightRequest = 55;
                listAttendiesHeightRequest = 40;
            }

            Recurrence = new RecurrenceDataViewModel(bookitem);
        }

        public async Task LoadTimeSlotsAsync(DateTime? selectedstart, DateTime? selectedend)
        {
            // Slots are requested for the booking's node on its start day only. Each returned slot
            // is stamped with that day and is marked selected when both its DateStart and DateEnd
            // equal the values passed in.
            var serviceTimeSlots = await DataStore.GetPoolTimeSlotsAsync(page, BookingItem.NODEID, null, BookingItem.dtSTARTDATE.Date);
            foreach (var poolts in serviceTimeSlots)
            {
                poolts.Date = BookingItem.dtSTARTDATE.Date;
                if (selectedstart == poolts.DateStart && selectedend == poolts.DateEnd)
                    poolts.SELECTED = true;
                PoolTimeSlots.Add(poolts);
            }

            // Descriptions are built on each read, so the view only sees the new slots after this
            // notification.
            OnPropertyChanged("PoolTimeSlotDescriptions");
        }

        public List<string> PoolTimeSlotDescriptions
        {
            get
            {
                if (IsNotPool)
                    return null;

                var descriptions = new List<string>();
                foreach (var pts in PoolTimeSlots)
                {
                    // A slot with CAPACITY 10 and USED 3 reads as its description followed by "7
                    // of 10 free" in parentheses; a past slot gets " (not available)" instead.
                    var desc = pts.DESCRIPTION + (pts.IsPast ? " (not available)" : $"({pts.CAPACITY - pts.USED} of {pts.CAPACITY} free)");
                    descriptions.Add(desc);
                }

                return descriptions;
            }
        }

        public PoolTimeSlot SelectedTimeSlot
        {
            get => selectedts;
            set
            {
                // The slot's description becomes the booking's POOL. Its Start and End are both
                // passed along with the booking's current start date, so the end is set on the
                // start day.
                SetProperty(ref selectedts, value);
                BookingItem.POOL = value.DESCRIPTION;
                BookingItem.SetStartDate(BookingItem.dtSTARTDATE, value.Start);
                BookingItem.SetEndDate(BookingItem.dtSTARTDATE, value.End);
            }
        }
        PoolTimeSlot selectedts;

        /// <summary>
        /// Pool bookings show only the date, because their time comes from the chosen slot.
        /// </summary>
        public string StartDateTime =>
            $"Start: {BookingItem.dtSTARTDATE:dd/MM/yy} " + (IsNotPool ? $"{BookingItem.dtSTARTDATE:HH:mm}" : "");

        /// <summary>
        /// Empty for a pool, whose end comes from its time slot.
        /// </summary>
        public string EndDateTime =>
            IsNotPool ? $"End: {BookingItem.dtENDDATE:dd/MM/yy HH:mm}" : "";

        public bool IsPool => BookingItem.IsPool;
        public bool IsNotPool => !BookingItem.IsPool;

        public string CONFIRM_TEXT => BookingItem.IsNew ? "PRENOTA" : "SALVA";
    }
}
