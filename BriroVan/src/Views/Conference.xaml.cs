/*
 * Shows a list of conference items for the id given to the constructor. Each time the page
 * appears, it empties the view model's ItemsConferance and refills it from
 * DataStore.GetResourceConferencesItems, and any failure is only logged.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.Helpers;
using BriroVan.Services;
using BriroVan.ViewModels;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Conference : ContentPage
    {
        ConferenceItemsViewModel viewModel;
        string uniqueid;

        /// <summary>
        /// Le sale chiamabili in conferenza dalla prenotazione; un tocco su una sala la chiama.
        /// </summary>
        public Conference(string UNIQUEID)
        {
            uniqueid = UNIQUEID;
            InitializeComponent();
            BindingContext = viewModel = new ConferenceItemsViewModel(this);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The list is emptied first so that appearing again, as after coming back from
                // another page, does not add every item a second time.
                viewModel.ItemsConferance.Clear();
                foreach (var c in await DataStore.GetResourceConferencesItems(this, uniqueid))
                    viewModel.ItemsConferance.Add(c);
            }
            catch (Exception ex)
            {
                LogApp.CallwsLog(ex, "Conference - OnAppearing");
            }
        }
    }
}
