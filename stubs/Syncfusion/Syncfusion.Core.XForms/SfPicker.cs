// Stand-in for Syncfusion's SfPicker and PickerMode (namespace Syncfusion.SfPicker.XForms): written from
// the app's callers (BookingStepOne.Layout.cs builds it in Dialog mode with a header, a FooterView holding
// the confirm button and ItemsSource bound to the capacities; BookingStepOne.xaml.cs opens it with IsOpen
// and reads SelectedItem). In Dialog mode it shows nothing until IsOpen is set; then it shows HeaderText,
// a plain Xamarin.Forms Picker over ItemsSource and, with ShowFooter, the FooterView. The picked item is
// kept in SelectedItem.
using System.Collections;
using Syncfusion.XForms;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode
    {
        Dialog
    }

    public class SfPicker : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(object), typeof(SfPicker), null,
            propertyChanged: (b, o, n) => ((SfPicker)b).OnItemsSourceChanged());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(SfPicker), null,
            propertyChanged: (b, o, n) => ((SfPicker)b).picker.Show(n));

        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
            nameof(IsOpen), typeof(bool), typeof(SfPicker), false,
            propertyChanged: (b, o, n) => ((SfPicker)b).UpdateVisibility());

        readonly Label header;
        readonly ItemPicker picker;
        readonly ContentView footerHost;
        readonly StackLayout dialog;

        public SfPicker()
        {
            header = new Label { IsVisible = false };
            picker = new ItemPicker();
            picker.Picked += item => SelectedItem = item;
            footerHost = new ContentView { IsVisible = false };
            dialog = new StackLayout { Children = { header, picker, footerHost }, IsVisible = false };
            Content = dialog;
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// PickerMode is only stored: the dialog stays hidden until IsOpen whatever the mode,
        /// unlike Syncfusion's SfPicker, whose Default mode shows the picker inline.
        /// </summary>
        public PickerMode PickerMode { get; set; }

        public string HeaderText
        {
            get { return header.Text; }
            set
            {
                header.Text = value;
                header.IsVisible = !string.IsNullOrEmpty(value);
            }
        }

        public Color HeaderBackgroundColor
        {
            get { return header.BackgroundColor; }
            set { header.BackgroundColor = value; }
        }

        public Color HeaderTextColor
        {
            get { return header.TextColor; }
            set { header.TextColor = value; }
        }

        public bool ShowFooter
        {
            get { return footerHost.IsVisible; }
            set { footerHost.IsVisible = value; }
        }

        public View FooterView
        {
            get { return footerHost.Content; }
            set { footerHost.Content = value; }
        }

        /// <summary>
        /// PickerWidth, PickerHeight and UnSelectedItemFontSize are only stored here and never size
        /// or style the picker, unlike Syncfusion's SfPicker, where they set the dialog's size and
        /// the font of the unselected items.
        /// </summary>
        public double PickerWidth { get; set; }

        public double PickerHeight { get; set; }

        public Color SelectedItemTextColor
        {
            get { return picker.TextColor; }
            set { picker.TextColor = value; }
        }

        public double SelectedItemFontSize
        {
            get { return picker.FontSize; }
            set { picker.FontSize = value; }
        }

        public double UnSelectedItemFontSize { get; set; }

        void UpdateVisibility()
        {
            dialog.IsVisible = IsOpen;
        }

        void OnItemsSourceChanged()
        {
            picker.SetSource(ItemsSource as IEnumerable);
            picker.Show(SelectedItem);
        }
    }
}
