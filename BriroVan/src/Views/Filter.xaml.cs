/*
 * Modal page for choosing services to filter a booking resource search. The constructor builds a
 * view model from the resource kind, room type, class, capacity and the passed item's location and
 * current services, and OnAppearing loads the service lists. Applying writes the checked service
 * IDs back into the caller's item and closes the modal. Closing dismisses without changing the
 * item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.Helpers;
using System;
using System.Text;
using BriroVan.Interfaces;
using Newtonsoft.Json;
using BriroVan.ViewModels;
using BriroVan.Models;
using Xamarin.Essentials;
using System.Linq;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Filter : ContentPage
    {
        ServiceFilterItemsViewModel viewModel = null;
        public string FilterIdList { get; set; }
        /// <summary>
        /// Reference to the caller's item, so the selection written in ApplyFilters is visible to
        /// the caller after the page is popped.
        /// </summary>
        Models.FindBookingResourceItem ItemfindResource = null;


        public Filter(string RESOURCES_KIND, string ROOMTYPE, string RESOURCES_CLASS, string CAPACITY, Models.FindBookingResourceItem itemfindResource)
        {
            InitializeComponent();
			UniPage.SetGlobalControls(Content);
            ItemfindResource = itemfindResource;
            try
            {
                viewModel = new ViewModels.ServiceFilterItemsViewModel(RESOURCES_KIND, ROOMTYPE, RESOURCES_CLASS, itemfindResource.LOCATION_ID, CAPACITY, itemfindResource.SERVICES);
                lblNoService.IsVisible = false;
                BindingContext = viewModel;


            }
            catch (Exception ex)
            {
                LogApp.CallwsLog(ex, "Master - Services Filter");
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Loading happens on every appearance, not only once in the constructor.
                viewModel.LoadItemsCommand.Execute(null);
            }
            catch (Exception ex)
            {
                DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                LogApp.CallwsLog(ex, "Master - OnAppearing");
            }
        }

        async void ApplyFilters(object sender, EventArgs e)
        {
            try
            {
                // Union drops duplicates, so an ID checked in both lists appears once, in
                // first-seen order: S checked {1,2} and F checked {2,5} give 1,2,5.
                var items = (from x in viewModel.ItemServicesFilterS where x.IsChecked select x.SERVICES_ID).Union
                (from x in viewModel.ItemServicesFilterF where x.IsChecked select x.SERVICES_ID);

                // Stored as a semicolon-separated string, e.g. "1;2;5"; no checked items give an
                // empty string.
                ItemfindResource.SERVICES = string.Join(";", items.ToArray());
                await Navigation.PopModalAsync(true);
            }
            catch (Exception ex)
            {
                await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                LogApp.CallwsLog(ex, "ApplyFilters");
            }
        }
        /// <summary>
        /// Leaves SERVICES as it was, discarding any unapplied check changes.
        /// </summary>
        async void CloseFilters(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync(true);
        }




    }
}
