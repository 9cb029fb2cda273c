// Stand-ins for the settings objects of Syncfusion's SfSchedule (Syncfusion.SfSchedule.XForms):
// ScheduleView, ScheduleAppointmentMapping, AppointmentStyle, HeaderStyle, ViewHeaderStyle,
// DayViewSettings/DayLabelSettings, WeekViewSettings/WeekLabelSettings and MonthViewSettings, written
// from the app's callers (Agenda.xaml and Agenda.xaml.cs). Only the members the app sets are here.
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    /// <summary>
    /// Only three views are here, while Syncfusion's ScheduleView also offers WorkWeekView and
    /// TimelineView.
    /// </summary>
    public enum ScheduleView
    {
        DayView,
        WeekView,
        MonthView
    }

    // Names of the properties of the DataSource items that hold each part of an appointment.
    public class ScheduleAppointmentMapping
    {
        public string StartTimeMapping { get; set; }

        public string EndTimeMapping { get; set; }

        public string SubjectMapping { get; set; }

        public string ColorMapping { get; set; }
    }

    // Bindable, since Agenda.xaml binds its colours to the schedule's binding context.
    public class AppointmentStyle : BindableObject
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(AppointmentStyle), Color.Default,
            propertyChanged: (b, o, n) => ((AppointmentStyle)b).Owner?.Refresh());

        /// <summary>
        /// Unlike TextColor, a change here calls no Refresh on the owner, so it never reaches the
        /// screen, unlike Syncfusion's SfSchedule, which colours the selected appointment's text
        /// with it.
        /// </summary>
        public static readonly BindableProperty SelectionTextColorProperty = BindableProperty.Create(
            nameof(SelectionTextColor), typeof(Color), typeof(AppointmentStyle), Color.Default);

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Color SelectionTextColor
        {
            get { return (Color)GetValue(SelectionTextColorProperty); }
            set { SetValue(SelectionTextColorProperty, value); }
        }

        internal SfSchedule Owner { get; set; }

        internal void Inherit(object bindingContext)
        {
            SetInheritedBindingContext(this, bindingContext);
        }
    }

    public class HeaderStyle
    {
        public Color TextColor { get; set; } = Color.Default;
    }

    public class ViewHeaderStyle
    {
        public Color CurrentDateTextColor { get; set; } = Color.Default;

        public Color CurrentDayTextColor { get; set; } = Color.Default;

        public Color DayTextColor { get; set; } = Color.Default;

        public Color DateTextColor { get; set; } = Color.Default;
    }

    public class DayViewSettings
    {
        public DayLabelSettings DayLabelSettings { get; set; }
    }

    public class DayLabelSettings
    {
        public string TimeFormat { get; set; }
    }

    public class WeekViewSettings
    {
        public WeekLabelSettings WeekLabelSettings { get; set; }
    }

    public class WeekLabelSettings
    {
        public string TimeFormat { get; set; }
    }

    public class MonthViewSettings
    {
        public Color TodayBackground { get; set; } = Color.Default;
    }

    public class VisibleDatesChangedEventArgs : System.EventArgs
    {
        public VisibleDatesChangedEventArgs(System.Collections.Generic.List<System.DateTime> visibleDates)
        {
            this.visibleDates = visibleDates;
        }

        // Lower-case as the app reads it (Agenda.xaml.cs).
        public System.Collections.Generic.List<System.DateTime> visibleDates { get; }
    }

    public class CellTappedEventArgs : System.EventArgs
    {
        public CellTappedEventArgs(System.DateTime datetime, object appointment)
        {
            Datetime = datetime;
            Appointment = appointment;
        }

        public System.DateTime Datetime { get; }

        public object Appointment { get; }
    }
}
