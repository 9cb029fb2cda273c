// Stand-in for Syncfusion's SfRotator and SfRotatorItem (Syncfusion.SfRotator.XForms): written from the
// app's callers (InfoResource.xaml places it; InfoResource.xaml.cs sets ItemsSource to a list of
// SfRotatorItem whose ItemContent is a tappable Image). It shows the ItemContent of each item, side by side.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfRotator.XForms
{
    public class SfRotator : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfRotator), null,
            propertyChanged: (b, o, n) => ((SfRotator)b).ShowItems());

        readonly StackLayout items;

        public SfRotator()
        {
            items = new StackLayout { Orientation = StackOrientation.Horizontal };
            Content = items;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        void ShowItems()
        {
            items.Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                if (item is SfRotatorItem rotatorItem && rotatorItem.ItemContent != null)
                {
                    items.Children.Add(rotatorItem.ItemContent);
                }
            }
        }
    }

    public class SfRotatorItem
    {
        public View ItemContent { get; set; }
    }
}
