/*
 * Shows today's first time slot for one parking pool and lets the user check in or free the spot.
 * OnAppearing loads the slot, binds it to the page, finds the user's existing booking id when the
 * server reports one, builds the BookingItem that both buttons send, and starts a Bluetooth scan
 * that updates INRANGE. OnDisappearing stops that scan. The buttons send the same item to
 * SaveBooking with different codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.Models;
using BriroVan.Services;

using DorvaLinCommon.Bluetooth;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingPark : ContentPage
    {
        string PoolId;
        string UniqueId;
        string PoolName;
        PoolTimeSlot Park;
        /// <summary>
        /// Stays null until OnAppearing gets at least one slot; both button handlers pass it to
        /// SaveBooking as it is.
        /// </summary>
        BookingItem item;

        public BookingPark(string poolid, string uniqueid = null)
        {
            this.PoolId = poolid;
            this.UniqueId = uniqueid;
            InitializeComponent();
            UniPage.SetGlobalControls(this.Content);
            // An empty slot lets the bindings resolve before the asynchronous load in OnAppearing
            // replaces it.
            BindingContext = new PoolTimeSlot();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Only today's slots are requested, and only the first one is used.
            List<PoolTimeSlot> park = await DataStore.GetPoolTimeSlotsAsync(this, this.PoolId, null, DateTime.Today);
            if (park.Count > 0)
            {
                this.Park = park[0];
                this.Park.AllowAlreadyBooked = false;
                this.Park.Date = DateTime.Today;
                this.PoolName = this.Park.DESCRIPTION;
                // Starts false so the page shows out of range until the scan callback reports
                // otherwise.
                this.Park.INRANGE = false;
                BindingContext = this.Park;
                // The lookup runs only when the server reports an existing booking and no id came
                // from the constructor. If no item matches NODE_POOL 1 and this pool, UniqueId
                // stays null.
                if (Park.USERALREADYBOOKED != 0 && UniqueId == null)
                {
                    IEnumerable<BookingItem> list = await DataStore.GetMyItemsAsync(this);
                    UniqueId = list.FirstOrDefault(x => x.NODE_POOL == 1 && x.NODE_ID == PoolId)?.UNIQUEID;
                }
                item = new BookingItem
                {
                    dtSTARTDATE = DateTime.Today,
                    dtENDDATE = DateTime.Today,
                    ROOMTYPE = "L",
                    RESOURCEID = this.PoolId,
                    NODEID = this.PoolId,
                    POOL = PoolName,
                    Mode = BookingItem.MODE_NEW,
                    UNIQUEID = UniqueId,
                    COMPANYID = App.Current.UserProfile.COD_AZIENDA,
                    FLG_CHECKIN = "1",
                    IsNear = true
                };
                // The callback copies each reported status into INRANGE. BTH_TEXT is also the key
                // OnDisappearing passes to StopScan.
                BlueTooth.StartScan(Park.BTH_TEXT, null, (p, status) => { Park.INRANGE = status; }, null);
            }
        }

        protected override void OnDisappearing()
        {
            // The scan started on appearing stops when the page leaves the screen.
            if (Park != null) BlueTooth.StopScan(Park.BTH_TEXT);
            base.OnDisappearing();
        }

        async void Checkin_Clicked(System.Object sender, System.EventArgs e)
        {
            EditBookingResponse result = await BriroVan.Services.DataStore.SaveBooking(this, item, null, null, "PI");
            if (result.Success)
            {
                await DisplayAlert("Operazione eseguita", "Parcheggio prenotato.", "OK");
                // Replacing MainPage drops the whole navigation stack, so the user cannot go back
                // to this page.
                Application.Current.MainPage = new OneBookingNavigationPage(new DorvaLinTabPage());
            }
            else
            {
                await DisplayAlert("Errore!", "Prenotazione non eseguita.", "OK");
            }
        }

        async void Checkout_Clicked(System.Object sender, System.EventArgs e)
        {
            // Sends the item that check-in uses, with code "BK" instead of "PI".
            EditBookingResponse result = await BriroVan.Services.DataStore.SaveBooking(this, item, null, null, "BK");
            if (result.Success)
            {
                await DisplayAlert("Operazione eseguita", "Posto parcheggio liberato.", "OK");
                Application.Current.MainPage = new OneBookingNavigationPage(new DorvaLinTabPage());
            }
            else
            {
                await DisplayAlert("Errore!", "Operazione non eseguita.", "OK");
            }
        }
    }
}
