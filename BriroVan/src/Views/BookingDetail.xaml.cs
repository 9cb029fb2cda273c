/*
 * Shows one booking, identified by the unique id and resource id given to the constructor, and
 * lets the user act on it. When the page appears with no view model, ProcessAppearing fetches the
 * details, attendees and services through DataStore, copies attendees and services into the
 * booking's first resource entry, sets list heights and then binds the view model. OnDisappearing
 * disposes and clears the view model, so each return to the page reloads it. Button handlers push
 * sub-pages or send edits through DataStore. Delete, extend and check-out replace the main page
 * with a new navigation root on success, while check-in forces a reload.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using BriroVan.ViewModels;
using BriroVan.Services;
using BriroVan.Models;
using BriroVan.Interfaces;
using BriroVan.Helpers;
using System.Linq;
using System.Collections.Generic;

namespace BriroVan.Views
{
    public partial class BookingDetail : ContentPage
    {
        /// <summary>
        /// Null means the booking must be fetched again. ProcessAppearing sets it and
        /// OnDisappearing clears it. The handlers read viewModel.Item, so they rely on a load that
        /// has completed.
        /// </summary>
        BookingDetailViewModel viewModel;
        /// <summary>
        /// Both ids are passed to every DataStore fetch in ProcessAppearing. InfoResource also uses
        /// resourceid.
        /// </summary>
        string uniqueid, resourceid;

        public List<GeneralResponse> results { get; set; }
        public GeneralResponse result { get; set; }

        /// <summary>
        /// The ids are stored before InitializeComponent. A view model built with null becomes the
        /// binding context, so the XAML has one until OnAppearing loads the real data.
        /// </summary>
        public BookingDetail(string UNIQUEID, string RESOURCEID)
        {
            uniqueid = UNIQUEID;
            resourceid = RESOURCEID;

            InitializeComponent();

            // This runs after InitializeComponent, which is where Content gets built.
            UniPage.SetGlobalControls(this.Content);
            this.BindingContext = new BookingDetailViewModel(null);          
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();                            
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await ProcessAppearing(false);
        }

        /// <summary>
        /// With ForceRefresh false, fetching happens only when viewModel is null. CheckIn passes
        /// true to reload while the page stays visible. The height and binding steps below run in
        /// both cases.
        /// </summary>
        async Task ProcessAppearing(bool ForceRefresh)
        {
            try
            {
                // The details, attendees and services are fetched on each appearance, since the
                // view model is disposed and dropped when the page disappears, and after a
                // check-in.
                if (viewModel == null || ForceRefresh)
                {
                    var item = await DataStore.GetMeetingDetailsAsync(this, resourceid, uniqueid);


                    // The view model wraps the fetched item, and the handlers later read it back
                    // as viewModel.Item.
                    viewModel = new BookingDetailViewModel(item);
                    viewModel.ItemAttendies.Clear();
                    foreach (var d in (await DataStore.GetMeetingAttendiesItemsAsync(this, resourceid, uniqueid)))
                    {
                        viewModel.ItemAttendies.Add(d);
                    }

                    if(item.resources == null || item.resources.Count == 0)
                    {
                        item.resources = new List<BookingResourceItem>()
                        {
                            new BookingResourceItem()
                            {
                                RESOURCEID = item.RESOURCEID,
                            }
                        };
                    }
                    // When the booking comes back without resources, a single entry holding
                    // the booking's own RESOURCEID is created, so index 0 always exists before
                    // attendees and services are appended to it.
                    item.resources[0].partecipants.AddRange(viewModel.ItemAttendies);

                    viewModel.ItemServices.Clear();
                    foreach (var l in (await DataStore.GetMeetingServicesItemsAsync(this, resourceid, uniqueid)))
                    {
                        // An invalid Base64 SERVICE_ICON throws FormatException here. The outer
                        // catch then only logs it, and the page keeps its previous binding
                        // context.
                        byte[] byteArray = Convert.FromBase64String(l.SERVICE_ICON);
                        // The decoded bytes are captured once, and a new MemoryStream is made each
                        // time the image source asks for a stream, so the icon can be read more
                        // than once.
                        ImageSource imgSource = ImageSource.FromStream( 
                           () => { return new System.IO.MemoryStream( byteArray ); } );

                        l.SERVICE_ICON_IMAGE = imgSource;
                        // The quantity field is shown only when REQUIRED_QUANTITY equals 1.
                        l.VISIBLE_QUANTITY = l.REQUIRED_QUANTITY == 1 ? true : false;
                        viewModel.ItemServices.Add(l);
                    }

                    item.resources[0].services.AddRange(viewModel.ItemServices);

                    // For ROOMTYPE "L", the agenda for the booking's node and time range is read.
                    // When it returns any meetings, the first one's CHECK_IN_STATUS overwrites the
                    // value that came with the details.
                    if ( item.ROOMTYPE == "L")
                    {
                        var meetings = await DataStore.GetAgendaAsync(this, null, viewModel.Item.NODE_ID, viewModel.Item.dtSTARTDATE, viewModel.Item.dtENDDATE);
                        if (meetings.Any()) 
                            item.CHECK_IN_STATUS = meetings.First().CHECK_IN_STATUS;
                    }
                }

                // Each attendee row gets 40 units, with 40 kept for an empty list: 3 attendees
                // give 120. Services use 60 per row on iOS (2 give 120) and 110 on Android (2 give
                // 220). On other platforms listServicesHeightRequest is left unchanged.
                viewModel.listAttendiesHeightRequest = viewModel.ItemAttendies.Count == 0 ? 40 : 40 * viewModel.ItemAttendies.Count;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    viewModel.listServicesHeightRequest = viewModel.ItemServices.Count == 0 ? 30 : 60 * viewModel.ItemServices.Count;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    viewModel.listServicesHeightRequest = viewModel.ItemServices.Count == 0 ? 55 : 110 * viewModel.ItemServices.Count;
                }

                // The view model is bound only after every collection and height is set. This line
                // runs on every appearance, not only after a fetch.
                this.BindingContext = viewModel;                
            }
            catch (Exception ex)
            {
                // Failures are only logged here, with no alert, and the binding context stays as
                // it was.
                LogApp.CallwsLog(ex, "BookingDetail");
            }
        }

        /// <summary>
        /// Uses the resourceid passed to the constructor, not the loaded item's RESOURCEID.
        /// </summary>
        public async void InfoResource(object sender, EventArgs e)
        {
            await App.PushAsync(new InfoResource(resourceid, viewModel.Item.IsPool));
        }

        public async void ManageListServices(object sender, EventArgs e)
        {
            // Passes the view model's own services collection together with the loaded item's ids.
            await App.PushAsync( new ManageServices(viewModel.ItemServices, viewModel.Item.RESOURCEID, viewModel.Item.UNIQUEID, false));
        }

        public async void ManageListAttendees(object sender, EventArgs e)
        {
            // Passes the attendees collection already loaded for this booking.
            await App.PushAsync(new ManageAttendees(viewModel.ItemAttendies, false, null, null));
        }


        public async void ManageDomotica(object sender, EventArgs e)
        {
            await App.PushAsync(new Domotica(viewModel.Item.RESOURCEID));
        }

        public async void ManageConference(object sender, EventArgs e)
        {
            await App.PushAsync(new Conference(viewModel.Item.UNIQUEID));
        }

        /// <summary>
        /// A recurring booking offers two choices. Any option starting with "T", the whole-series
        /// choice, sends MASTER_UNIQUEID so the series is targeted. The single-instance choice
        /// leaves it null. A non-recurring booking gets a yes/no confirmation instead. The deletion
        /// goes out as edit code "D".
        /// </summary>
        async void Delete(object sender, EventArgs e)
        {
            try
            {
                string MasterUniqueId = null;
                if (viewModel.Item.Recurrence != null)
                {
                    string option = await DisplayActionSheet("Vuoi cancellare la singola istanza o l'intera ricorrenza?",
                   "Annulla", null, "Singola istanza", "Tutta la ricorrenza");
                    if (option == null || option == "Annulla")
                    {
                        return;
                    }
                    if(option.StartsWith("T"))
                    {
                        MasterUniqueId = viewModel.Item.MASTER_UNIQUEID;
                    }
                }
                else
                {
                    bool answer = await DisplayAlert("Attenzione!", "Vuoi cancellare questa prenotazione?", "Sì", "No");
                    if (!answer)
                    {
                        return;
                    }
                }
                var ok = await DataStore.EditBooking(this, viewModel.Item.UNIQUEID, MasterUniqueId, "D");
                if (ok.Success)
                {
                    await DisplayAlert("Operazione eseguita", "Prenotazione cancellata.", "OK");
                    // Success replaces the main page with a new navigation root holding the tab
                    // page, which drops this page's navigation stack.
                    Application.Current.MainPage = new OneBookingNavigationPage(new DorvaLinTabPage());
                }
                else
                {
                    await DisplayAlert("Errore!", "Cancellazione non riuscita.", "OK");
                }
            }
            catch (Exception ex)
            {
                // The localized alert is shown before the exception is logged.
                await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"),
                    DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                LogApp.CallwsLog(ex, "BookingDetail - Delete");
            }
        }

        /// <summary>
        /// A non-pool booking is pushed 30 minutes later through EditBooking. A pool booking is
        /// instead saved again into the next time slot of its pool on the same day.
        /// </summary>
        async void Extend(object sender, EventArgs e)
        {
            string ErrorMsg;
            try
            {

                bool answer = await DisplayAlert("Attenzione!", "Stai posticipando l'orario di fine prenotazione: confermi?", "Sì", "No");
                if (!answer)
                {
                    return;
                }

                ErrorMsg = null;
                string newdate;
                // This default suffix stays when the server returns no EndDate. A returned 18:30
                // turns it into ": termina alle 18:30."
                newdate = " di 30 minuti.";
                if (viewModel.Item.IsNotPool)
                {
                    var ret = await DataStore.EditBooking(this, viewModel.Item.UNIQUEID, "30");

                    if (ret.Success)
                    {
                        if (ret.EndDate != null)
                        {
                            newdate = $": termina alle {ret.EndDate.Value:HH:mm}.";
                        }
                    }
                    else
                    {
                        // The server's response text becomes the message shown in the error alert.
                        ErrorMsg = ret.response;
                    }
                }
                else
                {
                    // Picks the earliest slot on the booking's start date whose Start is strictly
                    // after the booking's StartTime. With slots at 9:00, 11:00 and 14:00 and a
                    // start of 11:00, the 14:00 slot is chosen.
                    var nextSlot = (from s in  await DataStore.GetPoolTimeSlotsAsync(this, viewModel.Item.NODE_ID, viewModel.Item.RESOURCEID, viewModel.Item.StartDateOnly)
                                   where s.Start > viewModel.Item.StartTime
                                   orderby s.Start
                                   select s).FirstOrDefault();
                    if (nextSlot != null)
                    {
                        // A clone is edited, so the displayed item keeps its values. The copy
                        // takes the slot's pool id, times and description and is saved with code
                        // "EX".
                        var newbooking = (BookingItemDetails)viewModel.Item.Clone();
                        newbooking.NODEID = nextSlot.POOLID.ToString();
                        newbooking.StartTime = nextSlot.Start;
                        newbooking.EndTime = nextSlot.End;
                        newbooking.POOL =  nextSlot.DESCRIPTION;
                        var ret = await DataStore.SaveBooking(this, newbooking, null, null, "EX");
                        if (!ret.Success)
                        {
                            ErrorMsg = ret.response;
                        }
                    }
                    else
                    {
                        ErrorMsg = "Non esistono fasce orarie dopo la presente.";
                    }
                }

                // In both branches a null ErrorMsg means the extension succeeded.
                if (ErrorMsg != null)
                {
                    await DisplayAlert("Attenzione!", "Errore: non è stato possibile posticipare la prenotazione:\r\n" + ErrorMsg, "OK");
                }
                else
                {
                    // Pool bookings get the next-slot wording, while non-pool bookings get the
                    // suffix worked out above.
                    await DisplayAlert("Operazione eseguita", "Prenotazione posticipata" + (viewModel.Item.IsPool ? " alla successiva fascia oraria." : newdate), "OK");
                    Application.Current.MainPage = new OneBookingNavigationPage(new DorvaLinTabPage());
                }


            }
            catch (Exception ex)
            {
                await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"),
                   DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                LogApp.CallwsLog(ex, "BookingDetail - Extend");
            }
        }

        /// <summary>
        /// Check-out sends edit code "BK" by unique id for non-pool bookings. Pool bookings are
        /// instead saved again whole with the same code.
        /// </summary>
        async void Break(object sender, EventArgs e)
        {
            try
            {

                bool answer = await DisplayAlert("Attenzione!", "Stai eseguendo il CHECK-OUT, confermi?", "Sì", "No");
                if (!answer)
                {
                    return;
                }
                EditBookingResponse ret;

                if (viewModel.Item.IsNotPool)
                { 
                    ret = await DataStore.EditBooking(this, viewModel.Item.UNIQUEID, "BK");
                }
                else
                {
                    ret = await DataStore.SaveBooking(this, viewModel.Item, null, null, "BK");
                }
                if (ret.Success)
                {
                    await DisplayAlert("Operazione eseguita", "Check out completato", "OK");
                    Application.Current.MainPage = new OneBookingNavigationPage(new DorvaLinTabPage());
                }
                else
                {
                    // On failure the server response is not shown, only a fixed message.
                    await DisplayAlert("Errore!", "Check out non riuscito.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"),
                    DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                LogApp.CallwsLog(ex, "BookingDetail - Break");
            }
        }

        /// <summary>
        /// Actions.CheckIn decides success. On true the page refetches with ForceRefresh so it
        /// shows the new check-in status. This handler has no catch of its own.
        /// </summary>
        async public void CheckIn(object sender, EventArgs e)
        {
            var ret = await Actions.CheckIn(this, viewModel.Item, false);
            if (ret)
                await ProcessAppearing(true);
        }

        async void EditBooking(object sender, EventArgs e)
        {
            // MODE_EDIT is set before the recurrence question. Cancelling returns with that mode
            // already left on the item.
            viewModel.Item.Mode = BookingItem.MODE_EDIT;
            if (viewModel.Item.Recurrence != null)
            {
                string option = await DisplayActionSheet("Vuoi modificare la singola istanza o l'intera ricorrenza?",
               "Annulla", null, "Singola istanza", "Tutta la ricorrenza");
                if (option == null || option == "Annulla")
                {
                    return;
                }
                if (option.StartsWith("T"))
                {
                    // Any option starting with "T", the whole-series choice, switches the item to
                    // recurrence editing.
                    viewModel.Item.Mode = BookingItem.MODE_EDIT_RECURRENCE;
                }
            }
            // The company id comes from the signed-in user's profile before the item goes to
            // BookingStepTwo.
            viewModel.Item.COMPANYID = App.Current.UserProfile.COD_AZIENDA;
            await App.PushAsync(new BookingStepTwo(viewModel.Item, true));
        }

        async void ShowParticipantList(object sender, EventArgs e)
        {
            // Lists the colleagues booked on the same node for the booking's time range. Agenda
            // entries whose USER_EMAIL matches the current user are left out, and each tick shows
            // whether that person has checked in.
            var meetings = await DataStore.GetAgendaAsync(this, null, viewModel.Item.NODE_ID, viewModel.Item.dtSTARTDATE, viewModel.Item.dtENDDATE);
            var attendees = new System.Collections.ObjectModel.ObservableCollection<AttendiesItem>();
            foreach (var m in meetings)
            {
                if (m.USER_EMAIL != App.Current.UserProfile.EMAIL)
                {
                    attendees.Add(new AttendiesItem
                    {
                        FULLNAME = m.USER_DESC,
                        ShowTick = m.CheckinDone
                    });
                }
            }
                
            // The empty-list message is passed only when no other colleague remains. Otherwise an
            // empty string is passed.
            await App.PushAsync(new ManageAttendees(attendees, false, "Colleghi in quest'area", attendees.Any() ? "" : "Nessun altro collega per il momento"));
        }

        protected override void OnDisappearing()
        {
            // The view model is disposed and dropped each time the page disappears, including when
            // another page is pushed on top of it, so the next appearance loads it anew.
            viewModel?.Dispose();
            viewModel = null;
            base.OnDisappearing();
        }
    }
}
