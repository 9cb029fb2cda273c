/*
 * Shows one resource's bookings in a scheduler and routes taps on it into the booking pages. The
 * view model loads meetings each time the page appears and again whenever the scheduler's visible
 * dates change. Three buttons switch between day, week and month views. A tapped cell opens a new
 * booking, a booking's details or a booking of a pool item, depending on the view, on whether the
 * room is a pool and on whether an appointment was hit.
 */
using System;
using Syncfusion.SfSchedule.XForms;
using BriroVan.Helpers;
using BriroVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.Services;
using BriroVan.Models;
using System.Linq;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Agenda : ContentPage
    {
        ResourceAgendaViewModel viewModel;
        ResourceFindItem Room;
        public Agenda(ResourceFindItem room)
        {
            InitializeComponent();
            try
            {
                Room = room;
                BindingContext = viewModel = new ResourceAgendaViewModel(room);
                Title = "Disponibilità di " + room.RESOURCENAME;
            }
            catch(Exception ex)
            {
                LogApp.CallwsLog(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, including return from pages pushed by
            // schedule_CellTapped, and is not awaited.
            viewModel.LoadMeetingsAsync();
        }

        private void ScheduleMode_Clicked(object sender, EventArgs e)
        {
            // All three buttons are reset to black first so that only the chosen one ends up
            // highlighted. An unknown parameter leaves all of them black and the view unchanged.
            btnD.TextColor = btnM.TextColor = btnW.TextColor = Color.Black;
            switch ((sender as Button)?.CommandParameter as string)
            {
                case "D":
                    schedule.ScheduleView = ScheduleView.DayView;
                    btnD.TextColor = Color.FromHex("e11b22");
                    break;
                case "W":
                    schedule.ScheduleView = ScheduleView.WeekView;
                    btnW.TextColor = Color.FromHex("e11b22");
                    break;
                case "M":
                    schedule.ScheduleView = ScheduleView.MonthView;
                    btnM.TextColor = Color.FromHex("e11b22");
                    break;
            }
        }

        private void schedule_VisibleDatesChangedEvent(object sender, Syncfusion.SfSchedule.XForms.VisibleDatesChangedEventArgs e)
        {
            // The end is one day past the last visible date so that the whole last day is covered:
            // a week showing the 3rd to the 9th loads from the 3rd to the 10th.
            viewModel.LoadMeetingsAsync(e.visibleDates.First(), e.visibleDates.Last().AddDays(1));
        }

        private async void schedule_CellTapped(object sender, Syncfusion.SfSchedule.XForms.CellTappedEventArgs e)
        {
            if (schedule.ScheduleView == ScheduleView.MonthView)
            {
                // The mode handler is reused with btnD so that the button highlight matches the
                // new day view before it moves to the tapped date.
                this.ScheduleMode_Clicked(btnD, EventArgs.Empty);
                schedule.NavigateTo(e.Datetime);
                return;
            }

            // For a pool, only taps on an enabled Meeting do anything. Taps on empty cells are
            // ignored.
            if (Room.IsPool)
            {
                if (e.Appointment != null)
                {
                    if (e.Appointment is Meeting m && m.Enabled)
                    {
                        // The actual resource is looked up by the meeting's node, and its data is
                        // copied into the meeting so that it opens as a new booking.
                        ResourceFindItem item = await DataStore.GetResourceByIdAsync(this, null, m.NODE_ID);
                        m.RESOURCEID = item.RESOURCEID;
                        m.Mode = BookingItem.MODE_NEW;
                        m.COMPANYID = App.Current.UserProfile.COD_AZIENDA;
                        m.ICON_KEY = item.ICON_KEY;
                        m.IMAGE_KEY = item.IMAGE_KEY;
                        // An OVERLAP of "x" gives "1", anything else "0". A non-numeric
                        // CAPACITY_MAX falls back to 1: "12" gives 12, "" gives 1.
                        m.FLAG_CORRENTE = item.OVERLAP == "x"?"1":"0";
                        m.PARTICIPANTS = int.TryParse(item.CAPACITY_MAX, out int n) ? n : 1;
                        m.RESOURCENAME = item.RESOURCENAME;
                        m.RESOURCE_LOCATION = item.OULOCATION;
                        m.NODEID = item.NODE_ID;
                        await App.PushAsync(new BookingStepTwo(m, true));
                    }
                }
            }
            else if (e.Appointment != null)
            {
                // Details open only for the user's own bookings that have not yet ended.
                if ((e.Appointment as Meeting).OWNERID == App.Current.User && (e.Appointment as Meeting).dtENDDATE > DateTime.Now)
                    await App.PushAsync(new BookingDetail((e.Appointment as Meeting).UNIQUEID, Room.RESOURCEID));
            }
            else
            {
                // An empty cell starts a one-hour booking at the tapped time. The end date and
                // time come from AddHours, so 23:30 gives 00:30 on the next day.
                ResourceFindItem item = await DataStore.GetResourceByIdAsync(this, Room.RESOURCEID, null);
                await App.PushAsync(new BookingStepOne(item.RESOURCE_KIND,
                    item.ROOMTYPE,
                    item.RESOURCE_CLASS,
                    item.RESOURCEID,
                    new FindBookingResourceItem
                    {
                        STARTDATE = e.Datetime.Date,
                        STARTTIME = e.Datetime.TimeOfDay,
                        ENDDATE = e.Datetime.AddHours(1).Date,
                        ENDTIME = e.Datetime.AddHours(1).TimeOfDay,
                        RESOURCE_AVAILABLE = false,
                        RESOURCE_KIND = item.RESOURCE_KIND,
                        ROOMTYPE = item.ROOMTYPE,
                        RESOURCE_CLASS = item.RESOURCE_CLASS,
                        RESOURCE_ID = item.RESOURCEID,
                        LOCATION_DESC = "",
                        LOCATION_ID = new string[] { }
                    }));
            }
        }
    }
}
