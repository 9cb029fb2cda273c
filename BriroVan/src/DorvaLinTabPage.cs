/*
 * Builds the app's main tabbed screen with three child pages (agenda, bookings and settings), each
 * with a fixed Italian title and an icon, and keeps the tabbed page's own title equal to the title
 * of the selected tab.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;

namespace BriroVan
{
    public class DorvaLinTabPage : Xamarin.Forms.TabbedPage
    {
        public DorvaLinTabPage()
        {
            var agenda = new Views.ListMyBooking
            {
                Title = "La mia agenda",
                IconImageSource = "agendainactive.png"
            };
            var booking = new Views.BookingHome
            {
                Title = "Prenotazioni",
                IconImageSource = "bookinactive.png"
            };
           
            var setting = new Views.Settings
            {
                Title = "Impostazioni",
                IconImageSource = "settinginactive.png"
            };

            // On Android the tab bar moves to the bottom of the screen, on UWP header icons are
            // turned on, and other platforms keep their defaults.
            if(Device.RuntimePlatform== "Android")
                this.On<Android>().SetToolbarPlacement(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);
            else if (Device.RuntimePlatform == "UWP")
                this.On<Xamarin.Forms.PlatformConfiguration.Windows>().SetHeaderIconsEnabled(true);
               
                Children.Add(agenda);
            Children.Add(booking);
            Children.Add(setting);
            // Tabs are added in order, so the agenda tab at index 0 supplies the title shown
            // before any tab change.
            Title = Children[0].Title;
            BackgroundColor = Color.White; 
        }
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // Falls back to an empty title when no page is current.
            Title = CurrentPage?.Title ?? string.Empty;
        }
    }
}
