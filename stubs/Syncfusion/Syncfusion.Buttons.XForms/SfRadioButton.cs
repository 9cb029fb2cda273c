// Stand-in for Syncfusion's SfRadioButton, SfRadioGroupKey and SfRadioGroup (Syncfusion.Buttons.XForms,
// namespace Syncfusion.XForms.Buttons): written from the app's callers (BookingStepTwo.TimeSlotTemplate.cs makes
// SfRadioButtons with GroupKey = the page resource SfRadioGroupKey and binds IsChecked; BookingStepTwo.xaml
// declares the key and puts the list of those rows in an SfRadioGroup). Buttons sharing a key keep one
// checked: checking one unchecks the others; the user cannot untick the checked one.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfRadioButton : ToggleButton
    {
        SfRadioGroupKey joined;

        public SfRadioGroupKey GroupKey
        {
            get { return joined; }
            set
            {
                joined?.Leave(this);
                joined = value;
                joined?.Join(this);
                if (IsChecked == true)
                {
                    joined?.Checked(this);
                }
            }
        }

        protected override bool AcceptUserState(bool isChecked)
        {
            return isChecked;
        }

        protected override void OnIsCheckedChanged(bool? isChecked)
        {
            base.OnIsCheckedChanged(isChecked);
            if (isChecked == true)
            {
                joined?.Checked(this);
            }
        }
    }

    public class SfRadioGroupKey
    {
        readonly List<WeakReference<SfRadioButton>> members = new List<WeakReference<SfRadioButton>>();

        internal void Join(SfRadioButton button)
        {
            members.RemoveAll(w => !w.TryGetTarget(out var b) || b == button);
            members.Add(new WeakReference<SfRadioButton>(button));
        }

        internal void Leave(SfRadioButton button)
        {
            members.RemoveAll(w => !w.TryGetTarget(out var b) || b == button);
        }

        internal void Checked(SfRadioButton button)
        {
            foreach (var w in members.ToArray())
            {
                if (w.TryGetTarget(out var other) && other != button && other.IsChecked != false)
                {
                    other.IsChecked = false;
                }
            }
        }
    }

    public class SfRadioGroup : StackLayout
    {
    }
}
