/*
 * Drives the resource search and the start of a booking. The constructor sets pool and parking
 * modes from the arguments; when no filter is passed, it builds a default one and hands it back
 * through the ref parameter. LoadItemsCommand runs the search with the current FindItem, fills
 * ListItems and picks a map key. ClickBookingCommand checks the chosen result and opens either the
 * booking or the parking page. Location choices reach the search only after
 * FindLocationsTxtUpdated copies AcceptedFindLocations into FindItem.LOCATION_ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BriroVan.Interfaces;
using BriroVan.Models;
using BriroVan.Services;
using BriroVan.Views;
using Xamarin.Forms;
using System.Text;
using System.Linq;
using System.Windows.Input;
using DorvaLinCommon.Models;

namespace BriroVan.ViewModels
{
    public class ResourceFilterItemsViewModel : BaseModel
    {
        public FindBookingResourceItem FindItem { get; set; }

        public ObservableCollection<ResourceFindItem> ListItems { get; set; }

        public Command LoadItemsCommand { get; set; }

        public bool IsPool { get; set; }

        public bool IsNotPool => !IsPool;

        /// <summary>
        /// Created without a booking, so it starts non-recurring and its RecurrenceData stays null
        /// unless recurrence is turned on.
        /// </summary>
        public RecurrenceDataViewModel Recurrence { get; private set; } = new RecurrenceDataViewModel();

        public bool IsPark { get; set; }

        public bool IsNotPark => !IsPark;

        public bool IsMapAvailable => IsPool && MapKey != null;

        public bool IsNotPoolOrSingle => IsNotPool && IsNotSingle;

        public string TXT_SECTION_RESOURCE_FOUND { get; set; }

        public ICommand ClickInfoResourceCommand { get; private set; }

        /// <summary>
        /// A new Command is built on each read. Occupied resources, and searches that end past
        /// DT_MAX_BOOKING, stop with an alert before any navigation.
        /// </summary>
        public Command ClickBookingCommand => new Command(async e =>
        {
            var item = e as ResourceFindItem;
            if (item.OVERLAP == "x")
            {
                await Application.Current.MainPage.DisplayAlert("Attenzione!", "Risorsa occupata, impossibile prenotare.", "OK");
                return;
            }
            if (FindItem.ENDDATE > item.DT_MAX_BOOKING)
            {
                await Application.Current.MainPage.DisplayAlert("Attenzione!", $"Questa risorsa non è prenotabile oltre il {item.DT_MAX_BOOKING:d}", "OK");
                return;
            }
            if (!IsPark)
            {
                // The booking carries the search window, the resource's maximum capacity as
                // participants (0 when CAPACITY_MAX is not a number) and the current recurrence
                // selection.
                await App.PushAsync(new BookingStepTwo(
                    new BookingItem()
                    {
                        dtSTARTDATE = FindItem.StartDateTime,
                        dtENDDATE = FindItem.EndDateTime,
                        ROOMTYPE = FindItem.ROOMTYPE,
                        RESOURCEID = item.RESOURCEID,
                        RESOURCE_CLASS = FindItem.RESOURCE_CLASS,
                        ICON_KEY = item.ICON_KEY,
                        IMAGE_KEY = item.IMAGE_KEY,
                        FLAG_CORRENTE = (item.OVERLAP == "x") ? "1" : "0",
                        PARTICIPANTS = int.TryParse(item.CAPACITY_MAX, out int p) ? p : 0,
                        RESOURCENAME = item.RESOURCENAME,
                        RESOURCE_LOCATION = item.OULOCATION,
                        NODEID = item.NODE_ID,
                        Mode = BookingItem.MODE_NEW,
                        COMPANYID = App.Current.UserProfile.COD_AZIENDA,
                        Recurrence = Recurrence.RecurrenceData
                    }, false)
                );
            }
            else
                await App.PushAsync(new BookingPark(item.NODE_ID, null));
        });

        public ObservableCollection<object> SelectedFindLocations { get; set; } = new ObservableCollection<object>();
        public ObservableCollection<object> AcceptedFindLocations { get; set; } = new ObservableCollection<object>();

        List<LocationTreeItem> locations;
        public ObservableCollection<LocationTreeItem> Locations { get; set; }

        public string MapKey { get; private set; }

        /// <summary>
        /// FindItem is ref so that a default filter created here is also written into the caller's
        /// variable.
        /// </summary>
        public ResourceFilterItemsViewModel(
            ref FindBookingResourceItem FindItem,
            string RESOURCES_KIND,
            string ROOMTYPE,
            string RESOURCES_CLASS,
            string RESOURCE_ID,
            List<string> LocationIds = null)
        {
            Title = DependencyService.Resolve<ILocalized>().GetString("LISTMYBOOKING_TITLE_PAGE");
            ListItems = new ObservableCollection<ResourceFindItem>();
            Locations = new ObservableCollection<LocationTreeItem>();
            LoadItemsCommand = new Command(async o => await ExecuteLoadItemsCommand((Action)o));
            ClickInfoResourceCommand = new Command(async e => await App.PushAsync(new InfoResource((e as ResourceFindItem).RESOURCEID, ROOMTYPE == "L")));
            IsPool = ROOMTYPE == "L";
            IsPark = RESOURCES_KIND == "PARK";
            TXT_SECTION_RESOURCE_FOUND = DependencyService.Resolve<ILocalized>().GetString("FINDNEWBOOKING_SECTION_LIST_FOUND");
            this.FindItem = FindItem;
            if (this.FindItem is null)
            {
                var now = DateTime.Now;
                // Milliseconds are dropped so the window starts on a whole second.
                now = now.AddMilliseconds(-now.Millisecond);
                // The end is 30 minutes later, and both its date and its time come from that
                // value, so at 23:45 the end date is the next day with time 00:15.
                FindItem = this.FindItem = new FindBookingResourceItem()
                {
                    STARTDATE = now.Date,
                    ENDDATE = now.AddMinutes(30).Date,
                    STARTTIME = now.TimeOfDay,
                    ENDTIME = now.AddMinutes(30).TimeOfDay,
                    RESOURCE_AVAILABLE = false,
                    RESOURCE_KIND = RESOURCES_KIND,
                    ROOMTYPE = ROOMTYPE,
                    RESOURCE_CLASS = RESOURCES_CLASS,
                    RESOURCE_ID = RESOURCE_ID,
                    LOCATION_DESC = "",
                    LOCATION_ID = LocationIds?.ToArray() ?? Array.Empty<string>()
                };
                this.FindItem.LIST_CAPACITY = new ObservableCollection<string>();
                // Builds eleven capacity choices: 1 to 10 padded to two characters, such as "1 ",
                // then "+10".
                for (var i = 1; i < 12; i++)
                    this.FindItem.LIST_CAPACITY.Add((i < 11) ? i.ToString().PadRight(2) : "+10");
            }
        }

        string selectedCapacity;
        public string SelectedCapacity
        {
            get => selectedCapacity;
            set
            {
                if (selectedCapacity != value)
                {
                    selectedCapacity = value;
                    // "+10" goes to the search as "11"; other choices pass through as listed,
                    // padding included.
                    FindItem.CAPACITY = selectedCapacity == "+10" ? "11" : selectedCapacity;
                    OnPropertyChanged(nameof(SelectedCapacity));
                }
            }
        }

        private async Task ExecuteLoadItemsCommand(Action action)
        {
            // A call made while a search is running is dropped, not queued.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                ListItems.Clear();
                // For a pool search with no location chosen, the list is left empty, and the
                // callback, map key and notifications are skipped.
                if (NoPositionSelected)
                    return;
                var s = await DataStore.GetResourceByFilterItemsAsync(page, FindItem);
                var mapkeys = new List<string>();
                foreach (ResourceFindItem i in s)
                {
                    if (i.MAP_KEY != null && !mapkeys.Contains(i.MAP_KEY))
                        mapkeys.Add(i.MAP_KEY);
                    i.IsEnabled_BOOK = i.OVERLAP != "x";
                    ListItems.Add(i);
                }
                // A single result uses its own IMAGE_KEY as the map. Otherwise a map shows only
                // when all results that have a MAP_KEY share one, so keys A, A and none give A,
                // while A and B give null.
                if (s.Count() == 1)
                    MapKey = ListItems[0].IMAGE_KEY;
                else if (mapkeys.Count == 1)
                    MapKey = mapkeys.First();
                else
                    MapKey = null;            
                OnPropertyChanged(nameof(FindLocationsTxt));
                OnPropertyChanged(nameof(AVAILABLE_TEXT));
                OnPropertyChanged(nameof(IsMapAvailable));
                // The caller's callback, passed as the command parameter, runs only after a search
                // that reached the data store.
                action?.Invoke();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void FindLocationsTxtUpdated()
        {
            FindItem.LOCATION_ID = AcceptedFindLocations.Select(l => ((LocationTreeItem)l).NODE_ID).ToArray();
            OnPropertyChanged(nameof(FindLocationsTxt));
            OnPropertyChanged(nameof(NoPositionSelected));
        }

        public string FindLocationsTxt
        {
            get
            {
                // Returns null rather than an empty string when nothing has been accepted.
                if (AcceptedFindLocations.Count == 0)
                    return null;
                var sb = new Dictionary<string, string>();
                // NODE_ID is the dictionary key, so a node accepted twice would make Add throw.
                foreach (LocationTreeItem location in AcceptedFindLocations)
                    sb.Add(location.NODE_ID, location.NODE_DES);
                // Drops each accepted location that has at least one child, so the joined text
                // lists only the accepted locations without children.
                foreach (LocationTreeItem location in AcceptedFindLocations)
                    foreach (LocationTreeItem location2 in location.ChildLocations)
                        if (sb.ContainsKey(location.NODE_ID))
                            sb.Remove(location.NODE_ID);
                var z = from i in sb select i.Value;
                return string.Join(",", z);
            }
        }

        public string AVAILABLE_TEXT
        {
            get
            {
                if (IsPool)
                    return IsMapAvailable ? "Mappa postazione" : "";
                return IsNotSingle ? "Sale riunioni disponibili" : "Sala riunioni selezionata";
            }
        }

        public int PoolSpan => IsPool ? 2 : 1;

        /// <summary>
        /// A filter without a RESOURCE_ID searches many resources; with one, it targets a single
        /// resource.
        /// </summary>
        public bool IsNotSingle => string.IsNullOrEmpty(FindItem.RESOURCE_ID);

        /// <summary>
        /// True only for a multi-resource pool search outside parking with no accepted location;
        /// the search is skipped in that case.
        /// </summary>
        public bool NoPositionSelected => IsPool && IsNotSingle && !IsPark && AcceptedFindLocations.Count == 0;

        public async Task LoadLocationsAsync()
        {
            // The location tree is fetched once, with the filter of the first call, and reused
            // afterwards.
            if (locations == null)
                locations = await DataStore.GetResourceLocationItemsAsync(page, FindItem);
            Locations.Clear();
            foreach (LocationTreeItem location in locations)
                Locations.Add(location);
        }
    }
}
