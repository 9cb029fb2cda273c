// Stand-in for Syncfusion's ToggleButton (Syncfusion.Buttons.XForms, namespace Syncfusion.XForms.Buttons),
// the common base of SfCheckBox and SfRadioButton: written from the app's callers (IsChecked as bool?
// with IsCheckedProperty, CheckedColor, UncheckedColor, Text, TextColor, TickColor, FontSize,
// LineBreakModeProperty and the StateChanged event; TreeView.cs, UniPage.cs, BookingStepOne*.cs,
// BookingStepTwo.xaml, Filter.xaml, PopupLayout.Layout.cs/.ModesAndNodeTemplate.cs). Inside it is a plain Xamarin.Forms
// CheckBox beside a Label: ticking the CheckBox sets IsChecked and raises StateChanged.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class ToggleButton : ContentView
    {
        // Two-way by default: the callers bind it without a mode and read the model back
        // (PopupLayout.Layout.cs week days, BookingStepTwo.TimeSlotTemplate.cs SELECTED).
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            nameof(IsChecked), typeof(bool?), typeof(ToggleButton), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ToggleButton)b).OnIsCheckedChanged((bool?)n));

        public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(
            nameof(CheckedColor), typeof(Color), typeof(ToggleButton), Color.Default,
            propertyChanged: (b, o, n) => ((ToggleButton)b).UpdateColor());

        public static readonly BindableProperty UncheckedColorProperty = BindableProperty.Create(
            nameof(UncheckedColor), typeof(Color), typeof(ToggleButton), Color.Default,
            propertyChanged: (b, o, n) => ((ToggleButton)b).UpdateColor());

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(ToggleButton), null,
            propertyChanged: (b, o, n) => ((ToggleButton)b).UpdateText());

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(ToggleButton), Color.Default,
            propertyChanged: (b, o, n) => ((ToggleButton)b).label.TextColor = (Color)n);

        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(
            nameof(LineBreakMode), typeof(LineBreakMode), typeof(ToggleButton), LineBreakMode.WordWrap,
            propertyChanged: (b, o, n) => ((ToggleButton)b).label.LineBreakMode = Xamarin.Forms.LineBreakMode.WordWrap);

        readonly CheckBox box;
        readonly Label label;
        bool syncing;

        public ToggleButton()
        {
            box = new CheckBox { VerticalOptions = LayoutOptions.Center };
            label = new Label { VerticalOptions = LayoutOptions.Center, IsVisible = false, LineBreakMode = Xamarin.Forms.LineBreakMode.WordWrap };
            box.CheckedChanged += Box_CheckedChanged;
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
                Padding = new Thickness(0),
                Children = { box, label }
            };
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public Color CheckedColor
        {
            get { return (Color)GetValue(CheckedColorProperty); }
            set { SetValue(CheckedColorProperty, value); }
        }

        public Color UncheckedColor
        {
            get { return (Color)GetValue(UncheckedColorProperty); }
            set { SetValue(UncheckedColorProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public LineBreakMode LineBreakMode
        {
            get { return (LineBreakMode)GetValue(LineBreakModeProperty); }
            set { SetValue(LineBreakModeProperty, value); }
        }

        // Kept for the XAML that sets it (Filter.xaml); the tick is the CheckBox's own.
        public Color TickColor { get; set; }

        public double FontSize
        {
            get { return label.FontSize; }
            set { label.FontSize = value; }
        }

        // A tick on the inner CheckBox; a radio button refuses to be unticked by the user.
        protected virtual bool AcceptUserState(bool isChecked)
        {
            return true;
        }

        protected virtual void OnIsCheckedChanged(bool? isChecked)
        {
            syncing = true;
            try
            {
                box.IsChecked = isChecked == true;
            }
            finally
            {
                syncing = false;
            }
            UpdateColor();
            StateChanged?.Invoke(this, new StateChangedEventArgs(isChecked));
        }

        void Box_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (syncing)
            {
                return;
            }
            if (!AcceptUserState(e.Value))
            {
                syncing = true;
                try
                {
                    box.IsChecked = IsChecked == true;
                }
                finally
                {
                    syncing = false;
                }
                return;
            }
            IsChecked = e.Value;
        }

        void UpdateColor()
        {
            box.Color = IsChecked == true ? CheckedColor : UncheckedColor;
        }

        void UpdateText()
        {
            label.Text = Text;
            label.IsVisible = !string.IsNullOrEmpty(Text);
        }
    }

    // Stand-in for Syncfusion's StateChangedEventArgs: the new state of a ToggleButton.
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }

    // Stand-in for Syncfusion's LineBreakMode (only WordWrap is used, PopupLayout.ModesAndNodeTemplate.cs).
    public enum LineBreakMode
    {
        WordWrap
    }
}
