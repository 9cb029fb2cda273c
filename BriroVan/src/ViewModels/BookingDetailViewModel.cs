/*
 * Wraps one booking's details for display and, when beacons are enabled, keeps the item's IsNear
 * flag in step with a Bluetooth scan. The constructor starts a scan under the key "BookingDetail"
 * that fills BeaconList, and each change to that list recomputes IsNear. Dispose stops the scan
 * under the same key, so the owner must dispose the view model when it is done with it. The two
 * lock icon properties map the privacy flags to image names in both directions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;

using BriroVan.Interfaces;
using BriroVan.Models;
using BriroVan.Helpers;
using BriroVan.Services;
using BriroVan.Views;

using DorvaLinCommon.Bluetooth;
using DorvaLinCommon.Models;

using Shiny;

namespace BriroVan.ViewModels
{
    public class BookingDetailViewModel : DorvaLinCommon.Models.BaseModel, IDisposable
    {
        public BookingItemDetails Item { get; set; }
        public ObservableCollection<AttendiesItem> ItemAttendies { get; set; }
        public ObservableCollection<ServicesItem> ItemServices { get; set; }
        public ObservableList<Peripheral> BeaconListDebug => new ObservableList<Peripheral>();
        public ObservableList<Peripheral> BeaconList { get; } = new ObservableList<Peripheral>();
        public int listServicesHeightRequest { get; set; }
        public int listAttendiesHeightRequest { get; set; }

        public BookingDetailViewModel(BookingItemDetails item = null)
        {
            ItemAttendies = new ObservableCollection<AttendiesItem>();
            ItemServices = new ObservableCollection<ServicesItem>();

            Title = "La tua prenotazione";

            // With no item, an empty one is used, and no beacon handling is set up.
            if (item == null)
            {
                item = new BookingItemDetails();
            }
            else
            {
                // Emulation forces IsNear on; otherwise the item counts as near as soon as any
                // matching beacon is in the list.
                BeaconList.CollectionChanged += (sender, args) =>
                {
                    item.IsNear = App.Current.EmulateAllBeacons || BeaconList.Count > 0;
                };

                // The scan runs only when beacons are enabled and the check-in flag is not "0".
                // IsNear starts at the emulation setting until the list first changes.
                if (App.Current.UseBeacons && item.FLG_CHECKIN != "0")
                {
                    item.IsNear = App.Current.EmulateAllBeacons;

                    // BTH_TEXT holds names separated by semicolons, which are turned into a regex
                    // alternation anchored at the start: "A;B" becomes "^(A|B)".
                    BlueTooth.StartScan(
                        "BookingDetail",
                        new ScanFilter(false)
                        {
                            Name = "^(" + item.BTH_TEXT.Replace(';', '|') + ")",
                            MaxRssi = App.Current.Beacon_MaxRssi,
                            MaxBlindTime = App.Current.Beacon_MaxBlindTime
                        },
                        BeaconList
                        );
                }
            }

            Item = item;

            Recurrence = new RecurrenceDataViewModel(item);
        }

        #region Private

        public string PrivateSubjectIcon
        {
            get
            {
                return Item.SUBJECTPRIVATE ? "lock.png" : "lockopen.png";
            }
            set
            {
                // Any value other than "lock.png" clears the flag.
                Item.SUBJECTPRIVATE = value == "lock.png";
                OnPropertyChanged();
            }
        }

        public string PrivateOwnerIcon
        {
            get
            {
                return Item.OWNERPRIVATE ? "lock.png" : "lockopen.png";
            }
            set
            {
                Item.OWNERPRIVATE = value == "lock.png";
                OnPropertyChanged();
            }
        }

        public List<Meeting> ParticipantList { get; set; }

        /// <summary>
        /// Pairs the semicolon-separated UUIDs with the names in BTH_TEXT. Each UUID must parse as
        /// a Guid, or Guid.Parse throws.
        /// </summary>
        public (Guid[] Uuids, string[] Names) BeaconData
            => (Item.BTH_UUID.Split(';').Select(s => Guid.Parse(s)).ToArray(), Item.BTH_TEXT.Split(';'));

        /// <summary>
        /// The recurrence row takes 30 units only when a recurrence exists and collapses to 0
        /// otherwise.
        /// </summary>
        public int RecurrenceRowHeight
            => Item.Recurrence != null ? 30 : 0;

        public RecurrenceDataViewModel Recurrence { get; private set; }
        #endregion
        public void Dispose()
        {
            BlueTooth.StopScan("BookingDetail");
        }
    }
}
