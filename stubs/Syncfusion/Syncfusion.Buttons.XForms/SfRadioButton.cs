// Stand-in for Syncfusion's SfRadioButton, SfRadioGroupKey and SfRadioGroup (Syncfusion.Buttons.XForms,
// namespace Syncfusion.XForms.Buttons): written from the app's callers (BookingStepTwo.3.xaml.cs makes
// SfRadioButtons with GroupKey = the page resource SfRadioGroupKey and binds IsChecked; BookingStepTwo.xaml
// declares the key and sets GroupName and GroupKey on SfRadioGroup). Buttons sharing a key, or sitting in
// the same SfRadioGroup, keep one checked: checking one unchecks the others; the user cannot untick the
// checked one.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfRadioButton : ToggleButton
    {
        SfRadioGroupKey groupKey;
        SfRadioGroupKey joined;

        public SfRadioGroupKey GroupKey
        {
            get { return groupKey; }
            set
            {
                groupKey = value;
                JoinGroup();
            }
        }

        internal void JoinGroup()
        {
            var key = groupKey ?? (Parent as SfRadioGroup)?.EffectiveKey;
            if (key == joined)
            {
                return;
            }
            joined?.Leave(this);
            joined = key;
            joined?.Join(this);
            if (IsChecked == true)
            {
                joined?.Checked(this);
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            JoinGroup();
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
        public static readonly BindableProperty GroupNameProperty = BindableProperty.Create(
            nameof(GroupName), typeof(string), typeof(SfRadioGroup), null);

        // The key given to the radio buttons inside the group that have none of their own.
        public static readonly BindableProperty GroupKeyProperty = BindableProperty.Create(
            nameof(GroupKey), typeof(SfRadioGroupKey), typeof(SfRadioGroup), null,
            propertyChanged: (b, o, n) => ((SfRadioGroup)b).Rejoin());

        readonly SfRadioGroupKey ownKey = new SfRadioGroupKey();

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        public SfRadioGroupKey GroupKey
        {
            get { return (SfRadioGroupKey)GetValue(GroupKeyProperty); }
            set { SetValue(GroupKeyProperty, value); }
        }

        internal SfRadioGroupKey EffectiveKey
        {
            get { return GroupKey ?? ownKey; }
        }

        void Rejoin()
        {
            foreach (var child in Children)
            {
                (child as SfRadioButton)?.JoinGroup();
            }
        }
    }
}
