/*
 * Moves services between two lists: those on the booking and those offered by the resource.
 * Removing a service from the booking puts it back in the resource list, and adding one moves it
 * the other way. As long as the lists start with no shared items, each item sits in only one list
 * at a time. NoService and ServicesAvailable are two views of one flag, and setting NoService
 * notifies both.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using BriroVan.Models;
using BriroVan.Interfaces;

using DorvaLinCommon.Models;

namespace BriroVan.ViewModels
{
    public class ManageServicesItemsViewModel : DorvaLinCommon.Models.BaseModel
    {
        public ObservableCollection<ServicesItem> ItemServicesResource { get; set; }
        public ObservableCollection<ServicesItem> ItemServicesBooking { get; set; }
        public System.Windows.Input.ICommand ClickRemoveServices { get; private set; }
        public System.Windows.Input.ICommand ClickAddServices { get; private set; }
        public bool AllowEdit { get; private set; } 
        public bool NoService { get => noservice; set { SetProperty(ref noservice, value); OnPropertyChanged("ServicesAvailable"); } }
        public bool ServicesAvailable => !NoService;
       
        bool noservice;
        public ManageServicesItemsViewModel(ObservableCollection<ServicesItem> itemServicesBooking, bool allowEdit)
        {
            Title = "Manage Services";
            AllowEdit = allowEdit;
            ItemServicesResource = new ObservableCollection<ServicesItem>();
            ItemServicesBooking = new ObservableCollection<ServicesItem>();

            // The booking list is a new collection holding the same items as the one passed in, so
            // moves do not change the caller's collection.
            foreach (var service in itemServicesBooking)
            {
                ItemServicesBooking.Add(service);
            }

            ClickRemoveServices = new Command(e =>
            {
                var item = e as ServicesItem;
                ItemServicesBooking.Remove(item);
                ItemServicesResource.Add(item);
            });

            ClickAddServices = new Command(e =>
            {
                var resource = e as ServicesItem;
                // An empty or null quantity defaults to "1". The item object itself is changed, so
                // the default stays if the item is later removed.
                if (string.IsNullOrEmpty(resource.SERVICES_QUANTITY))
                    resource.SERVICES_QUANTITY = "1";
                ItemServicesResource.Remove(resource);
                ItemServicesBooking.Add(resource);
            });
        }
    }
}
