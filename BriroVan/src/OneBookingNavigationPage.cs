/*
 * Wraps a root page in a navigation stack whose bar uses one fixed hex background color with white
 * text.
 */
using Xamarin.Forms;

namespace BriroVan
{
    public class OneBookingNavigationPage : NavigationPage
    {
        public OneBookingNavigationPage(Page root) : base(root)
        {
            BarBackgroundColor = Color.FromHex("e11b22");
            BarTextColor = Color.White;
        }
    }
}
