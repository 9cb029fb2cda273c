/*
 * Drives the second step of making or editing a booking, for a BookingItem that is handed in and
 * shared with a BookItemViewModel set as the binding context. The constructor hides form rows
 * based on the item's IsNew and IsEdit flags and wires the recurrence popup. Pool bookings load
 * their time slots when the page appears. Picker handlers keep the end no earlier than the start,
 * and the recurrence popup copies its data into the item when accepted. Saving checks the required
 * fields, then sends the item with the view model's services and attendees to
 * DataStore.SaveBooking.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.Helpers;
using BriroVan.Interfaces;
using BriroVan.Models;
using BriroVan.Services;
using BriroVan.ViewModels;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingStepTwo : ContentPage
    {
        #region Public Properties

        public System.Collections.Generic.List<GeneralResponse> results { get; set; }
        public GeneralResponse result { get; set; }

        #endregion

        #region Private Variables

        private BookItemViewModel viewModel;
        private BookingItem BookingItem;
        /// <summary>
        /// Set once by the constructor; decides whether OnAppearing passes the booking's own start
        /// and end dates to the slot lookup or passes nulls.
        /// </summary>
        private bool selectpool;

        #endregion

        #region Constructors

        public BookingStepTwo(BookingItem bookingItem, bool SelectPool = false)
        {
            this.BookingItem = bookingItem;
            selectpool = SelectPool;

            InitializeComponent();
            // The template is assigned after InitializeComponent because lstFasceOrarie exists
            // only once the XAML has been loaded.
            lstFasceOrarie.ItemTemplate = LoadDataTemplate();

            UniPage.SetGlobalControls(this.Content);

            if (bookingItem.IsNew)
            {
                // A height of 0 collapses the start and end date rows, so a new booking shows no
                // date pickers.
                rowStartDate.Height = rowEndDate.Height = 0;
            }

            if (!bookingItem.IsEdit)
            {
                rowRecurse.Height = 0;
            }
            popup.Closed += Popup_Closed;

            BindingContext = viewModel = new BookItemViewModel(this, bookingItem);
            if (bookingItem.IsEditRecurr)
            {
                popup.Show(false);
                popup.Dismiss();
            }
        }

        #endregion

        #region Protected Methods / Overrides

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Slots load only while the list is empty, so coming back from a pushed page such as
            // ManageServices does not reload them or drop the current selection.
            if (BookingItem.IsPool && viewModel.PoolTimeSlots.Count == 0)
                await viewModel.LoadTimeSlotsAsync(selectpool ? BookingItem.dtSTARTDATE : (DateTime?)null, selectpool ? BookingItem.dtENDDATE : (DateTime?)null);
        }

        #endregion

        #region Methods

        public void OnChangedDate(object sender, EventArgs e)
        {
            // For example, if the start is moved to day 5 while the end is on day 3, the end is
            // pulled forward to day 5.
            if (BookingItem.EndDateOnly < BookingItem.StartDateOnly)
                BookingItem.EndDateOnly = BookingItem.StartDateOnly;
        }

        public void OnChangedTime(object sender, EventArgs e)
        {
            if (BookingItem.EndTime < BookingItem.StartTime)
            {
                // The picker the user just moved wins. With a start of 14:00 and an end of 13:00,
                // changing StartTime gives an end of 14:30, while changing the end picker gives a
                // start of 12:30.
                if (sender == StartTime)
                    BookingItem.EndTime = BookingItem.StartTime.Add(new TimeSpan(0, 30, 0));
                else
                    BookingItem.StartTime = BookingItem.EndTime.Subtract(new TimeSpan(0, 30, 0));
            }
        }

        public async void ManageListServices(object sender, EventArgs e)
        {

            // The view model's own collection is passed, so changes made on the pushed page appear
            // in the lists that SaveBooking later sends.
            await App.PushAsync(new ManageServices(viewModel.ItemServices, this.BookingItem.RESOURCEID, "", true));
            
        }

        public async void ManageListAttendees(object sender, EventArgs e)
        {
            await App.PushAsync(new ManageAttendees(viewModel.ItemAttendies, true, null, null));
        }

        public async void OnInfoResource(object sender, EventArgs e)
        {
            await App.PushAsync(new InfoResource(this.BookingItem.RESOURCEID, this.BookingItem.IsPool));
        }

        #endregion

        #region Event Handlers

        private async void SaveBooking(object sender, EventArgs e)
        {
            BookingItem book = viewModel.BookingItem;

            // The null-conditional means a null resource class skips the subject check, and
            // ToUpper makes "c" match as well.
            if (BookingItem.RESOURCE_CLASS?.ToUpper() == "C")
            {
                if (string.IsNullOrEmpty(book.SUBJECT))
                {
                    await DisplayAlert("Attenzione!", "Inserire l'oggetto", "OK");
                    return;
                }
            }

            try
            {
                if (book.IsPool)
                {
                    // When NODEID is set it overwrites RESOURCEID on the shared booking item
                    // before saving.
                    if (book.NODEID != null)
                        book.RESOURCEID = book.NODEID;

                    // SingleOrDefault throws if more than one slot is SELECTED; the catch below
                    // then shows the generic alert.
                    book.POOL = viewModel.PoolTimeSlots.SingleOrDefault(ts => ts.SELECTED)?.DESCRIPTION;
                    if (book.POOL == null)
                    {
                        await DisplayAlert("Attenzione!", "Selezionare una fascia oraria", "OK");
                        return;
                    }
                }

                // ToList sends copies of the bound collections, taken at the moment of saving.
                var response = await DataStore.SaveBooking(this, book, viewModel.ItemServices.ToList(), viewModel.ItemAttendies.ToList());

                if (response.Success)
                {
                    await DisplayAlert("Operazione eseguita", "Prenotazione confermata.", "OK");
                    // Replacing MainPage discards the whole navigation stack, including this page.
                    App.Current.MainPage = new OneBookingNavigationPage(new DorvaLinTabPage());
                }
                else
                {
                    await DisplayAlert("Errore!", "Prenotazione non eseguita.\r\n" + response.error, "OK");
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while saving shows the localized generic alert and is
                // logged, so the user stays on the form.
                await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                LogApp.CallwsLog(ex, "BookingStepTwo - NewBooking");
            }
        }

        private async void Map_Clicked(object sender, EventArgs e)
        {
            UniPage.SetWait(true);

            ResourceImageItem imgresult = null;
            try
            {
                imgresult = await DataStore.GetImagesAsync(this, App.Current.UserProfile.COD_AZIENDA, BookingItem.IMAGE_KEY, null, "ICON");
            }
            catch (Exception ex)
            {
                LogApp.CallwsLog(ex, "BookingStepTwo - Map");
            }
            // The wait indicator is cleared after the try/catch, so it also goes off when the
            // image request fails.
            UniPage.SetWait(false);
            // A null result or a null image both lead to the generic alert instead of the map.
            if (imgresult?.IMGRESOURCE != null)
                await App.PushAsync(new ShowImage(imgresult.IMGRESOURCE, "Mappa postazione"));
            else
                await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            // Recurrence is copied only when the popup is accepted; a cancelled popup leaves the
            // previous value.
            if (popup.Accepted)
                BookingItem.Recurrence = viewModel.Recurrence.RecurrenceData;
        }

        private void chkRecursive_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            // The popup owns the recurrence state, so the page just forwards the event to it.
            popup.chkRecursive_StateChanged(sender, e);
        }

        private void Recurse_Tapped(object sender, EventArgs e)
        {
            popup.Recurse_Tapped(sender, e);
        }

        private void ApplyChoice(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            // The checked slot becomes the booking's slot; SELECTED follows the radio button.
            if (e.IsChecked == true)
                viewModel.SelectedTimeSlot = (PoolTimeSlot)((BindableObject)sender).BindingContext;
        }
        #endregion
    }
}
