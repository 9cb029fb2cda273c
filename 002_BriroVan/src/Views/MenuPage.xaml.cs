using Xamarin.Forms;

namespace BriroVan.Views
{
    public partial class MenuPage : MasterDetailPage
    {
        /// <summary>
        /// Does not call InitializeComponent, so the XAML master and detail pages are never loaded.
        /// </summary>
        public MenuPage()
        {
        }
    }
}
