// Stand-in for Syncfusion's SfSchedule (Syncfusion.SfSchedule.XForms): written from the app's callers
// (Agenda.xaml sets ScheduleView, DataSource, the mapping and styles, Locale and the handlers of
// VisibleDatesChangedEvent and CellTapped; Agenda.xaml.cs switches ScheduleView, calls NavigateTo and reads
// visibleDates, Datetime and Appointment). It computes its visible dates from ScheduleView and the shown
// date (day view: that day; week view: the week holding it, starting on the Locale's first day of week;
// month view: the six weeks covering its month) and raises VisibleDatesChangedEvent whenever they change
// (and once after it is first placed on screen). It shows a header with the visible range between "<" and
// ">" buttons, which move back and forth as a swipe does; in day and week view, per visible day and hour,
// a tappable time cell followed by the DataSource appointments over that hour (read through the
// AppointmentMapping property names); in month view, a tappable cell per day with its appointment count.
// A tap raises CellTapped with the cell's date-time and the tapped appointment (null on an empty cell).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public class SfSchedule : ContentView
    {
        public static readonly BindableProperty ScheduleViewProperty = BindableProperty.Create(
            nameof(ScheduleView), typeof(ScheduleView), typeof(SfSchedule), ScheduleView.DayView,
            propertyChanged: (b, o, n) => ((SfSchedule)b).Refresh());

        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(
            nameof(DataSource), typeof(IEnumerable), typeof(SfSchedule), null,
            propertyChanged: (b, o, n) => ((SfSchedule)b).OnDataSourceChanged((IEnumerable)o, (IEnumerable)n));

        readonly Label header;
        readonly StackLayout body;
        DateTime shownDate = DateTime.Today;
        List<DateTime> raisedDates;
        AppointmentStyle appointmentStyle;
        ScheduleAppointmentMapping appointmentMapping;
        HeaderStyle headerStyle;
        string locale;
        bool placed;

        public SfSchedule()
        {
            header = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            var previous = new Button { Text = "<" };
            var next = new Button { Text = ">" };
            previous.Clicked += (s, e) => Move(-1);
            next.Clicked += (s, e) => Move(1);
            body = new StackLayout { Spacing = 0 };
            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { previous, header, next } },
                    new ScrollView { Content = body, VerticalOptions = LayoutOptions.FillAndExpand }
                }
            };
            Refresh();
        }

        public event EventHandler<VisibleDatesChangedEventArgs> VisibleDatesChangedEvent;

        public event EventHandler<CellTappedEventArgs> CellTapped;

        public ScheduleView ScheduleView
        {
            get { return (ScheduleView)GetValue(ScheduleViewProperty); }
            set { SetValue(ScheduleViewProperty, value); }
        }

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public ScheduleAppointmentMapping AppointmentMapping
        {
            get { return appointmentMapping; }
            set
            {
                appointmentMapping = value;
                Refresh();
            }
        }

        public AppointmentStyle AppointmentStyle
        {
            get { return appointmentStyle; }
            set
            {
                if (appointmentStyle != null)
                {
                    appointmentStyle.Owner = null;
                }
                appointmentStyle = value;
                if (value != null)
                {
                    value.Owner = this;
                    value.Inherit(BindingContext);
                }
                Refresh();
            }
        }

        public HeaderStyle HeaderStyle
        {
            get { return headerStyle; }
            set
            {
                headerStyle = value;
                Refresh();
            }
        }

        public ViewHeaderStyle ViewHeaderStyle { get; set; }

        public DayViewSettings DayViewSettings { get; set; }

        public WeekViewSettings WeekViewSettings { get; set; }

        public MonthViewSettings MonthViewSettings { get; set; }

        public string Locale
        {
            get { return locale; }
            set
            {
                locale = value;
                Refresh();
            }
        }

        public void NavigateTo(DateTime dateTime)
        {
            shownDate = dateTime.Date;
            Refresh();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            appointmentStyle?.Inherit(BindingContext);
        }

        // The first VisibleDatesChangedEvent comes once the schedule is on screen, that is after the page
        // holding it has been built, as on a device.
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (placed || Parent == null)
            {
                return;
            }
            placed = true;
            try
            {
                Device.BeginInvokeOnMainThread(() => RaiseVisibleDates(true));
            }
            catch (InvalidOperationException)
            {
                // No UI thread (Xamarin.Forms not started): the first dates are taken as known without
                // an event; later changes are raised as usual.
                raisedDates = VisibleDates();
            }
        }

        CultureInfo Culture
        {
            get
            {
                if (!string.IsNullOrEmpty(locale))
                {
                    try
                    {
                        return new CultureInfo(locale);
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }
                return CultureInfo.CurrentCulture;
            }
        }

        List<DateTime> VisibleDates()
        {
            var firstDay = Culture.DateTimeFormat.FirstDayOfWeek;
            DateTime start;
            int count;
            // Only WeekView and MonthView get their own ranges here; any other view value, such as
            // the library's work-week or timeline views, falls to the default and shows the single
            // shown date.
            switch (ScheduleView)
            {
                case ScheduleView.WeekView:
                    start = shownDate.AddDays(-(((int)shownDate.DayOfWeek - (int)firstDay + 7) % 7));
                    count = 7;
                    break;
                case ScheduleView.MonthView:
                    var first = new DateTime(shownDate.Year, shownDate.Month, 1);
                    start = first.AddDays(-(((int)first.DayOfWeek - (int)firstDay + 7) % 7));
                    count = 42;
                    break;
                default:
                    start = shownDate;
                    count = 1;
                    break;
            }
            return Enumerable.Range(0, count).Select(i => start.AddDays(i)).ToList();
        }

        void Move(int step)
        {
            switch (ScheduleView)
            {
                case ScheduleView.WeekView:
                    shownDate = shownDate.AddDays(7 * step);
                    break;
                case ScheduleView.MonthView:
                    shownDate = new DateTime(shownDate.Year, shownDate.Month, 1).AddMonths(step);
                    break;
                default:
                    shownDate = shownDate.AddDays(step);
                    break;
            }
            Refresh();
        }

        void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= DataSource_CollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += DataSource_CollectionChanged;
            }
            Refresh();
        }

        void DataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        internal void Refresh()
        {
            if (header == null)
            {
                return;
            }
            var dates = VisibleDates();
            var culture = Culture;
            header.TextColor = headerStyle?.TextColor ?? Color.Default;
            switch (ScheduleView)
            {
                case ScheduleView.WeekView:
                    header.Text = dates.First().ToString("d", culture) + " - " + dates.Last().ToString("d", culture);
                    break;
                case ScheduleView.MonthView:
                    header.Text = shownDate.ToString("MMMM yyyy", culture);
                    break;
                default:
                    header.Text = shownDate.ToString("D", culture);
                    break;
            }
            body.Children.Clear();
            var appointments = Appointments();
            if (ScheduleView == ScheduleView.MonthView)
            {
                ShowMonth(dates, appointments, culture);
            }
            else
            {
                ShowDays(dates, appointments, culture);
            }
            RaiseVisibleDates(false);
        }

        void RaiseVisibleDates(bool first)
        {
            if (!placed)
            {
                return;
            }
            var dates = VisibleDates();
            if (!first && raisedDates != null && raisedDates.SequenceEqual(dates))
            {
                return;
            }
            if (!first && raisedDates == null)
            {
                // The first event is still queued; it will carry the dates of that moment.
                return;
            }
            raisedDates = dates;
            VisibleDatesChangedEvent?.Invoke(this, new VisibleDatesChangedEventArgs(dates));
        }

        void ShowDays(List<DateTime> dates, List<Appointment> appointments, CultureInfo culture)
        {
            var timeFormat = (ScheduleView == ScheduleView.WeekView
                ? WeekViewSettings?.WeekLabelSettings?.TimeFormat
                : DayViewSettings?.DayLabelSettings?.TimeFormat) ?? "HH:mm";
            foreach (var day in dates)
            {
                var dayHeader = new Label { Text = day.ToString("ddd dd/MM", culture) };
                if (ViewHeaderStyle != null)
                {
                    dayHeader.TextColor = day == DateTime.Today ? ViewHeaderStyle.CurrentDateTextColor : ViewHeaderStyle.DateTextColor;
                }
                body.Children.Add(dayHeader);
                // Every day here lists all 24 hours, from 0 to 23. The library instead limits the
                // time slots with the StartHour and EndHour of DayViewSettings and
                // WeekViewSettings.
                for (int hour = 0; hour < 24; hour++)
                {
                    var cellStart = day.AddHours(hour);
                    var cellEnd = cellStart.AddHours(1);
                    var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                    row.Children.Add(Tappable(new Label { Text = cellStart.ToString(timeFormat, culture), WidthRequest = 50 }, cellStart, null));
                    // An appointment is listed again in each hour cell it overlaps, so a
                    // 09:30-11:15 appointment appears in the 09, 10 and 11 rows. The library draws
                    // one block spanning its time instead.
                    foreach (var appointment in appointments.Where(a => a.Start < cellEnd && a.End > cellStart))
                    {
                        var label = new Label
                        {
                            Text = appointment.Subject + " " + appointment.Start.ToString("HH:mm", culture) + "-" + appointment.End.ToString("HH:mm", culture),
                            BackgroundColor = appointment.Color,
                            TextColor = appointmentStyle?.TextColor ?? Color.Default
                        };
                        row.Children.Add(Tappable(label, cellStart, appointment.Item));
                    }
                    body.Children.Add(row);
                }
            }
        }

        void ShowMonth(List<DateTime> dates, List<Appointment> appointments, CultureInfo culture)
        {
            var grid = new Grid { ColumnSpacing = 1, RowSpacing = 1 };
            for (int column = 0; column < 7; column++)
            {
                grid.Children.Add(new Label { Text = dates[column].ToString("ddd", culture) }, column, 0);
            }
            for (int i = 0; i < dates.Count; i++)
            {
                var day = dates[i];
                int count = appointments.Count(a => a.Start < day.AddDays(1) && a.End > day);
                var cell = new Label { Text = day.Day.ToString(culture) + (count > 0 ? " (" + count + ")" : "") };
                if (day.Month != shownDate.Month)
                {
                    cell.Opacity = 0.5;
                }
                if (day == DateTime.Today && MonthViewSettings != null)
                {
                    cell.BackgroundColor = MonthViewSettings.TodayBackground;
                }
                grid.Children.Add(Tappable(cell, day, null), i % 7, 1 + i / 7);
            }
            body.Children.Add(grid);
        }

        View Tappable(View view, DateTime dateTime, object appointment)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => CellTapped?.Invoke(this, new CellTappedEventArgs(dateTime, appointment));
            view.GestureRecognizers.Add(tap);
            return view;
        }

        /// <summary>
        /// Only the start, end, subject and color mappings are read. All-day and recurrence
        /// mappings are ignored, so a recurring appointment shows only once, at its own start,
        /// unlike the library, which expands the recurrence rule. An item whose start or end does
        /// not read as a DateTime is skipped.
        /// </summary>
        List<Appointment> Appointments()
        {
            var list = new List<Appointment>();
            var mapping = appointmentMapping;
            if (DataSource == null || mapping == null)
            {
                return list;
            }
            foreach (var item in DataSource.Cast<object>().ToList())
            {
                if (item == null)
                {
                    continue;
                }
                var start = Read(item, mapping.StartTimeMapping);
                var end = Read(item, mapping.EndTimeMapping);
                if (!(start is DateTime startTime) || !(end is DateTime endTime))
                {
                    continue;
                }
                list.Add(new Appointment
                {
                    Item = item,
                    Start = startTime,
                    End = endTime,
                    Subject = Read(item, mapping.SubjectMapping)?.ToString(),
                    Color = Read(item, mapping.ColorMapping) is Color color ? color : Color.Default
                });
            }
            // Appointments are sorted by start time, so those sharing an hour cell appear in that
            // order from left to right.
            return list.OrderBy(a => a.Start).ToList();
        }

        static object Read(object item, string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }
            return item.GetType().GetProperty(propertyName)?.GetValue(item);
        }

        class Appointment
        {
            public object Item;
            public DateTime Start;
            public DateTime End;
            public string Subject;
            public Color Color;
        }
    }
}
