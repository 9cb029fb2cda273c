/*
 * Code-behind for a Xamarin.Forms content view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardResourceFilterViewTemplate : ContentView
    {
        public CardResourceFilterViewTemplate()
        {
            // Builds the XAML-declared children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
