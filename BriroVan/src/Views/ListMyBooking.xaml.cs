/*
 * Shows the user's bookings through a view model and loads them each time the page appears, unless
 * NotificationDelegate.ManageNotification returns true first. The list's refresh indicator is
 * ended when the view model's IsBusy turns false. A check-in button reloads the list afterwards,
 * and leaving the page stops the Bluetooth scan when beacons are in use.
 */
using System;

using Xamarin.Forms;
using BriroVan.Models;
using BriroVan.ViewModels;
using BriroVan.Services;
using BriroVan.Helpers;
using BriroVan.Interfaces;

namespace BriroVan.Views
{
    public partial class ListMyBooking : ContentPage
    {
        BookingItemsViewModel viewModel;
        public ListMyBooking()
        {
            try
            {
                
                InitializeComponent();
                UniPage.SetGlobalControls(this.Content);

                BindingContext = viewModel = new BookingItemsViewModel(this);
                viewModel.PropertyChanged += (sender, e) =>
                {
                    // Ends refreshing only when IsBusy becomes false, so the indicator stays up
                    // while a load is running.
                    if (e.PropertyName == "IsBusy" && !this.viewModel.IsBusy) { this.ItemsListView.EndRefresh(); }

                };
            }
            catch (Exception ex)
            {
                LogApp.CallwsLog(ex);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (!NotificationDelegate.ManageNotification(this))
                {
                    viewModel.LoadItemsCommand.Execute(null);

                    ItemsListView.EndRefresh();
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(
                        DependencyService.Resolve<ILocalized>().GetString("ALERT"),
                        DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");

                LogApp.CallwsLog(ex, "ListMyBooking - OnAppearing");
            }
        }

        protected override void OnDisappearing()
        {
            if (App.Current.UseBeacons) { DorvaLinCommon.Bluetooth.BlueTooth.StopScan(null); }
            
            base.OnDisappearing();
        }

        public async void CheckIn(object sender, EventArgs e)
        {
            // The booking is the binding context of the button's parent, so the button must sit in
            // an element bound to a BookingItem; otherwise null is passed.
            await Actions.CheckIn(this, ((Button)sender).Parent.BindingContext as BookingItem);
            // Reloads so the list shows the state after check-in.
            viewModel.LoadItemsCommand.Execute(null);
        }
    }
}
