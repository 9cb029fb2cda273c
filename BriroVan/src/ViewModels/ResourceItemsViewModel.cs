/*
 * Builds the resource list shown to the user. Loading adds the user's preferred resources marked
 * as favourites, then, when beacons are enabled, starts a Bluetooth scan. The scan callback maps
 * each seen peripheral's name to rooms through BeaconRoomCache. Rooms reported present are moved
 * or inserted within the first six places, ordered by signal strength, and flagged near. Rooms
 * reported gone lose the near flag if they are favourites and are removed otherwise. All changes
 * to Items from the scan run inside BeginInvokeOnMainThread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using BriroVan.Interfaces;
using BriroVan.Models;
using BriroVan.Services;
using BriroVan.Views;
using DorvaLinCommon.Bluetooth;

namespace BriroVan.ViewModels
{
    public class ResourceItemsViewModel : DorvaLinCommon.Models.BaseModel
    {
        public ObservableCollection<ResourceItemList> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        public INavigation Navigation { get; }
        public string TXT_SECTION_FAVORITES { get; set; }

        /// <summary>
        /// Each get builds a new Command whose parameter is a ResourceItemList. Kind "PARK" opens
        /// BookingPark with the node id; any other kind opens BookingStepOne with kind, room type,
        /// class and resource id.
        /// </summary>
        public Command ClickFavoriteResourceCommand
        {
            get
            {
                return new Command(async (e) =>
                {
                    var resource = e as ResourceItemList;
                    if (resource.RESOURCE_KIND != "PARK")
                        await App.PushAsync(new BookingStepOne(resource.RESOURCE_KIND, resource.ROOMTYPE, resource.RESOURCES_CLASS, resource.RESOURCEID, null));
                    else
                        await App.PushAsync(new BookingPark(resource.NODE_ID, null));
                });
            }
        }

        public Command ClickInfoResourceCommand
        {
            get
            {
                return new Command(async (e) =>
                {
                    var resource = e as ResourceItemList;
                    await App.PushAsync(new InfoResource(resource.RESOURCEID, resource.isPool));
                });
            }
        }

        Shiny.ObservableList<DorvaLinCommon.Models.Peripheral> BeaconList { get; } = new Shiny.ObservableList<DorvaLinCommon.Models.Peripheral>();

        public ResourceItemsViewModel()
        {
            Title = DependencyService.Resolve<ILocalized>().GetString("LISTMYBOOKING_TITLE_PAGE");
            Items = new ObservableCollection<ResourceItemList>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            TXT_SECTION_FAVORITES = DependencyService.Resolve<ILocalized>().GetString("LISTMYBOOKING_SECTION_FAVORITES");
        }

        /// <summary>
        /// Favourites are appended with IsFavourite set. That flag later decides whether a room
        /// that leaves beacon range stays listed or is removed.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            var favourites = await DataStore.GetUserPreferredResourcesItemsAsync(page, true);
            foreach (var favourite in favourites)
            {
                favourite.IsFavourite = true;
                Items.Add(favourite);
            }

            StartScan();
        }

        void StartScan()
        {
            if (!App.Current.UseBeacons)
                return;

            // The callback's status flag chooses between placing the rooms for that beacon (true)
            // and withdrawing them (false).
            BlueTooth.StartScan(".", App.Current.Beacon_MaxRssi, App.Current.Beacon_MaxBlindTime, BeaconList, (p, status) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The first lookup of a beacon name loads its rooms, and later lookups of the
                    // same name reuse them. A name with no rooms changes nothing.
                    var rooms = BeaconRoomCache.Get(p.Name);
                    if (rooms.Count == 0)
                        return;

                    foreach (var item in rooms)
                    {
                        item.BTH_Rssi = p.Rssi;
                        // A room counts as already listed when either its resource id or its node
                        // id matches a listed entry.
                        var listed = Items.FirstOrDefault(i => i.RESOURCEID == item.RESOURCEID || i.NODE_ID == item.NODE_ID);

                        if (status)
                        {
                            int position = 0;
                            // The position moves past entries whose BTH_Rssi is at or below this
                            // reading, and stops at 6. For example, with listed readings -80, -70,
                            // -60 and a reading of -65, it passes the first two entries and stops
                            // at position 2.
                            while (position < Items.Count && Items[position].BTH_Rssi <= p.Rssi && position < 6)
                                position++;

                            // A room whose place would be seventh or later is neither inserted nor
                            // moved.
                            if (position < 6)
                            {
                                if (listed != null)
                                {
                                    listed.IsNear = true;
                                    // Removing an item listed before the position moves the position up.
                                    if (Items.IndexOf(listed) < position) position--;
                                    Items.Remove(listed);
                                    Items.Insert(position, listed);
                                }
                                else
                                {
                                    item.IsNear = true;
                                    Items.Insert(position, item);
                                }
                            }
                        }
                        else if (listed != null)
                        {
                            if (listed.IsFavourite)
                            {
                                listed.IsNear = false;
                                // Assigning the same item back to its index raises a Replace
                                // change on the ObservableCollection, so listeners see the cleared
                                // IsNear flag.
                                Items[Items.IndexOf(listed)] = listed;
                            }
                            else
                                Items.Remove(listed);
                        }
                    }
                });
            }, App.Current.EmulateBeaconList);
        }
    }
}
