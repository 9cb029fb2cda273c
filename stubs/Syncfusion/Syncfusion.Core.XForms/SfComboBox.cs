// Stand-in for Syncfusion's SfComboBox (namespace Syncfusion.XForms.ComboBox): written from the app's
// caller (PopupLayout.Layout.cs binds DataSource and SelectedItem, sets DisplayMemberPath, SelectedIndex,
// TextSize and DropDownTextSize). It offers its DataSource in a plain Xamarin.Forms Picker, showing each
// item's DisplayMemberPath property, and keeps the picked item in SelectedItem. A SelectedIndex given
// before the source arrives is the default: whenever there is a source and no selected item (also when a
// binding brings a null), that item is selected, and a two-way binding passes it on to the model.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(
            nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
            propertyChanged: (b, o, n) => ((SfComboBox)b).OnDataSourceChanged());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(SfComboBox), null,
            propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged());

        readonly ItemPicker picker;
        string displayMemberPath;
        int defaultIndex = -1;

        public SfComboBox()
        {
            picker = new ItemPicker();
            picker.Picked += item => SelectedItem = item;
            Content = picker;
        }

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return displayMemberPath; }
            set
            {
                displayMemberPath = value;
                picker.ItemDisplayBinding = string.IsNullOrEmpty(value) ? null : new Binding(value);
            }
        }

        public int SelectedIndex
        {
            get { return picker.SelectedIndex; }
            set
            {
                var items = picker.ItemsSource;
                if (items != null && value >= 0 && value < items.Count)
                {
                    SelectedItem = items[value];
                }
                else
                {
                    defaultIndex = value;
                }
            }
        }

        public double TextSize
        {
            get { return picker.FontSize; }
            set { picker.FontSize = value; }
        }

        public double DropDownTextSize { get; set; }

        void OnDataSourceChanged()
        {
            picker.SetSource(DataSource);
            OnSelectedItemChanged();
        }

        void OnSelectedItemChanged()
        {
            var items = picker.ItemsSource;
            if (SelectedItem == null && items != null && defaultIndex >= 0 && defaultIndex < items.Count)
            {
                SelectedItem = items[defaultIndex];
                return;
            }
            picker.Show(SelectedItem);
        }
    }
}
