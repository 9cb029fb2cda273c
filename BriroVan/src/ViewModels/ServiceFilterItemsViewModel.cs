/*
 * Loads the service and feature choices for a resource search defined by kind, room type, class,
 * location and capacity. Items with SERVICES_TYPE "S" go to ItemServicesFilterS and all others to
 * ItemServicesFilterF. An item starts checked when its id appears in the semicolon-separated
 * selection string given to the constructor. HASFEATURES, HASSERVICES and HASNOTHING are computed
 * from the two counts and have no setters, so the load raises their change notifications itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using BriroVan.Models;
using BriroVan.Views;
using BriroVan.Services;

namespace BriroVan.ViewModels
{
    public class ServiceFilterItemsViewModel : DorvaLinCommon.Models.BaseModel
    {
        string selectedservices;

        public ObservableCollection<ServicesItem> ItemServicesFilterS { get; set; }
        public ObservableCollection<ServicesItem> ItemServicesFilterF { get; set; }

        public Command LoadItemsCommand { get; set; }
        public string RESOURCES_KIND { get; set; }
        public string ROOMTYPE { get; set; }
        public string RESOURCES_CLASS { get; set; }
        public string[] LOCATION { get; set; }
        public string CAPACITY { get; set; }

        public bool HASFEATURES
        {
            get { return ItemServicesFilterF.Count() > 0; }
        }

        public bool HASSERVICES
        {
            get { return ItemServicesFilterS.Count() > 0; }
        }
        public bool HASNOTHING {
            get { return ItemServicesFilterF.Count() + ItemServicesFilterS.Count() == 0; }
        }

        public ServiceFilterItemsViewModel( string _RESOURCES_KIND, string _ROOMTYPE, string _RESOURCES_CLASS, string[] _LOCATION, string _CAPACITY, string _selectedservices)
        {
            Title = "Filter Services";
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            ItemServicesFilterS = new ObservableCollection<ServicesItem>();
            ItemServicesFilterF = new ObservableCollection<ServicesItem>();

            this.RESOURCES_KIND = _RESOURCES_KIND;
            this.ROOMTYPE = _ROOMTYPE;
            this.RESOURCES_CLASS = _RESOURCES_CLASS;
            this.LOCATION = _LOCATION;
            this.CAPACITY = _CAPACITY;
            this.selectedservices = _selectedservices;
        }


        async Task ExecuteLoadItemsCommand()
        {
            // A call made while a load is running returns at once. The finally block clears IsBusy
            // even when the fetch throws.
            if (IsBusy)
                return;

            IsBusy = true;

            // A null selection leaves selected null, so no item starts checked. For example, "A;B"
            // splits into "A" and "B", and only items whose SERVICES_ID is exactly one of them are
            // checked.
            var selected = selectedservices?.Split(';');

            try
            {
                // Both lists are emptied before the fetch, so a null result or a failed fetch
                // leaves them empty.
                ItemServicesFilterS.Clear();
                ItemServicesFilterF.Clear();

                var items = await DataStore.GetServiceFilterItemsAsync(page,
                    RESOURCES_CLASS,
                    ROOMTYPE,
                    RESOURCES_KIND,
                    CAPACITY,
                    LOCATION,
                    true);

                if (items != null)
                foreach (var item in items)
                {
                    item.IsChecked = selected != null && (Array.IndexOf(selected, item.SERVICES_ID) >= 0 );

                    if (item.SERVICES_TYPE == "S")
                        ItemServicesFilterS.Add(item);
                    else
                        ItemServicesFilterF.Add(item);
                }

                // The three counts can change only during a load, so notifying here is enough to
                // refresh anything bound to them.
                OnPropertyChanged("HASFEATURES");
                OnPropertyChanged("HASSERVICES");
                OnPropertyChanged("HASNOTHING");
            }
            finally
            {
                IsBusy = false;
            }
        }


    }
}
