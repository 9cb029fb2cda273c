/*
 * Lets the user pick services for one resource. When the page appears, it loads the resource's
 * services, drops any already in the view model's booking list, and binds the rest. The refresh
 * handler writes the booking list back into the collection the caller passed in, then closes the
 * page. That collection is shared with the caller, so the caller reads the result from it.
 */
using Shiny.BluetoothLE;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.Models;
using BriroVan.Views;
using System.Collections.ObjectModel;
using BriroVan.ViewModels;
using BriroVan.Services;
using BriroVan.Helpers;
using System.Runtime.CompilerServices;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageServices : ContentPage
    {
        private ManageServicesItemsViewModel viewModel = null;
        private ObservableCollection<ServicesItem> Listservices;
        private bool AllowEdit { get; set; }
        private string resourceid;
        private string uniqueid;

        /// <summary>
        /// listServices is kept by reference and rewritten in RefreshServices, so it serves as both
        /// the input and the output of this page.
        /// </summary>
        public ManageServices(ObservableCollection<ServicesItem> listServices, string RESOURCEID, string UNIQUEID="", bool allowEdit = true)
        {
            Listservices = listServices;
            resourceid = RESOURCEID;
            uniqueid = UNIQUEID;
            AllowEdit = allowEdit;
            InitializeComponent();
            UniPage.SetGlobalControls(Content);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // A new view model is built on every appearance, so the lists are rebuilt each
                // time the page is shown again.
                viewModel = new ManageServicesItemsViewModel(Listservices,AllowEdit);
                viewModel.ItemServicesResource.Clear();
                IEnumerable<ServicesItem> listServices = await DataStore.GetResourceServicesItemsAsync(this, resourceid, true);
                foreach (ServicesItem itemServices in listServices)
                {
                    // Only a REQUIRED_QUANTITY of exactly 1 shows the quantity; 0 or 2 both give
                    // false.
                    itemServices.VISIBLE_QUANTITY = itemServices.REQUIRED_QUANTITY == 1 ? true : false;

                    // A service whose SERVICES_ID is already booked is left out of the available
                    // list.
                    if (!viewModel.ItemServicesBooking.Any(s => s.SERVICES_ID == itemServices.SERVICES_ID))
                        viewModel.ItemServicesResource.Add(itemServices);
                }
                // NoService counts the loaded services before filtering. If every loaded service
                // is already booked, the resource list is empty but NoService is false.
                viewModel.NoService = (listServices.Count() == 0);

                // Binding is set only after both lists are filled.
                BindingContext = viewModel;
            }
            catch (Exception e) { LogApp.CallwsLog(e, "ManageServices - BookingDetail"); }
        }
        private async void RefreshServices(object sender, EventArgs e)
        {
            // Clearing and refilling, instead of assigning a new collection, keeps the caller's
            // reference valid before the page is popped.
            Listservices.Clear();
            foreach (ServicesItem itemServices in viewModel.ItemServicesBooking)
            {
                Listservices.Add(itemServices);
            }

            await Navigation.PopAsync(true);
        }
    }
}
