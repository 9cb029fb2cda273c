/*
 * Shows the home-automation commands of one resource. The constructor hands the resource id to the
 * view model, and each appearance refills ItemsDomotica from
 * DataStore.GetResourceCmdDomoticaItemsAsync for that id, with any failure only logged.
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
    public partial class Domotica : ContentPage
    {
        DomoticaItemsViewModel viewModel;

        /// <summary>
        /// I comandi domotici della sala prenotata; un tocco su un comando lo esegue.
        /// </summary>
        public Domotica(string RESOURCEID)
        {
            InitializeComponent();
            BindingContext = viewModel = new DomoticaItemsViewModel(RESOURCEID);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                viewModel.ItemsDomotica.Clear();
                foreach (var d in await DataStore.GetResourceCmdDomoticaItemsAsync(this, viewModel.RESOURCE_ID))
                    viewModel.ItemsDomotica.Add(d);
            }
            catch (Exception ex)
            {
                // The catch keeps a failed load inside this async void method, where no caller
                // could catch it; the list is then left empty or partly filled.
                LogApp.CallwsLog(ex, "Domotica - OnAppearing");
            }
        }
    }
}
