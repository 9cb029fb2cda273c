/*
 * Loads the bookings shown in one resource's agenda for a date range, which starts as today
 * through tomorrow. LoadMeetingsAsync waits for any running load, narrows the range to whole dates
 * and refills Meetings. A single resource gets its agenda fetched and annotated, while a pool gets
 * one slot list per day turned into meetings built here. Each meeting keeps a reference back to
 * this view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BriroVan.Interfaces;
using BriroVan.Models;
using BriroVan.Services;
using BriroVan.Views;
using Xamarin.Forms;
using System.Text;
using DorvaLinCommon.Models;

namespace BriroVan.ViewModels
{
    public class ResourceAgendaViewModel : BaseModel
    {
        public ObservableCollection<Meeting> Meetings { get; set; }
        public ResourceFindItem ROOM { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public ResourceAgendaViewModel(ResourceFindItem Room)
        {
            Title = DependencyService.Resolve<ILocalized>().GetString("AGENDA_TITLE_PAGE");
            ROOM = Room;
            Start = DateTime.Today;
            End = DateTime.Today.AddDays(1);
            Meetings = new ObservableCollection<Meeting>();
        }

        public Color TEXTCOLOR => ROOM.IsPool ? Color.White : Color.FromHex("0083a9");

        public async void LoadMeetingsAsync(DateTime? start = null, DateTime? end = null)
        {
            // Polls every 250 ms instead of returning, so overlapping calls run one after another
            // rather than being dropped.
            while (IsBusy)
                await Task.Delay(250);
            IsBusy = true;
            try
            {
                if (start != null)
                    Start = start.Value.Date;
                if (end != null)
                    End = end.Value.Date;
                Meetings.Clear();
                if (!ROOM.IsPool)
                {
                    var agenda = await DataStore.GetAgendaAsync(this.page, ROOM.RESOURCEID, null, Start, End);
                    foreach (var meeting in agenda)
                    {
                        meeting.ROOMTYPE = ROOM.ROOMTYPE;
                        meeting.CurrentUser = App.Current.User;
                        meeting.viewModel = this;
                        // A non-numeric CAPACITY_MAX leaves the meeting's own CAPACITY unchanged.
                        if (int.TryParse(ROOM.CAPACITY_MAX, out int capacity))
                            meeting.CAPACITY = capacity;
                        Meetings.Add(meeting);
                    }
                }
                else
                {
                    // End is exclusive: Start Monday and End Wednesday fetch Monday and Tuesday,
                    // and the default range fetches today only.
                    for (var d = Start.Date; d < End; d = d.AddDays(1))
                    {
                        var postazioni = await DataStore.GetPoolTimeSlotsAsync(page, ROOM.NODE_ID, null, d.Date);
                        foreach (var item in postazioni)
                        {
                            // Slot times are offsets within the day, so a Start of 9:30 becomes d
                            // plus 570 minutes. The subject shows free places, e.g. capacity 10
                            // with 3 used reads "(7 liberi)".
                            Meetings.Add(new Meeting()
                            {
                                NODE_ID = item.POOLID.ToString(),
                                dtSTARTDATE = d.AddMinutes(item.Start.TotalMinutes),
                                dtENDDATE = d.AddMinutes(item.End.TotalMinutes),
                                SUBJECT = $"{item.DESCRIPTION} ({item.CAPACITY - item.USED} liberi)",
                                ROOMTYPE = ROOM.ROOMTYPE,
                                PARTICIPANTS = item.USED,
                                CAPACITY = item.CAPACITY,
                                CurrentUser = App.Current.User,
                                viewModel = this
                            });
                        }
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
