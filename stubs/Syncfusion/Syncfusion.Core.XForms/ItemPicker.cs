// Part of the Syncfusion stand-ins (SfComboBox, SfPicker): a plain Xamarin.Forms Picker over any
// source that reports the item the user picks and shows a selected item without reporting it back.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms
{
    class ItemPicker : Picker
    {
        bool syncing;

        public event Action<object> Picked;

        public ItemPicker()
        {
            SelectedIndexChanged += (s, e) =>
            {
                if (!syncing && SelectedIndex >= 0)
                {
                    Picked?.Invoke(ItemsSource[SelectedIndex]);
                }
            };
        }

        public void SetSource(IEnumerable source)
        {
            syncing = true;
            try
            {
                ItemsSource = source == null ? null : source as IList ?? source.Cast<object>().ToList();
            }
            finally
            {
                syncing = false;
            }
        }

        public void Show(object selected)
        {
            syncing = true;
            try
            {
                SelectedIndex = ItemsSource == null || selected == null ? -1 : ItemsSource.IndexOf(selected);
            }
            finally
            {
                syncing = false;
            }
        }
    }
}
