/*
 * Code-behind for a content view whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardListViewTemplate : ContentView
    {
        public CardListViewTemplate()
        {
            // Builds the child elements declared in the XAML; skipping it leaves the view empty.
            InitializeComponent();
        }
    }
}
