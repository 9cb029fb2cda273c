/*
 * Master-detail page whose constructor builds its layout from the XAML markup.
 */
using Xamarin.Forms;

namespace BriroVan.Views
{
    public partial class MenuPage : MasterDetailPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }
    }
}
