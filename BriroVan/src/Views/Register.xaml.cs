/*
 * A modal page for submitting a registration request with a name and email. Submitting checks the
 * email, asks the user to confirm, sends the request through the data store, reports the result
 * and then closes the modal. The exit button closes it without sending anything.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register : ContentPage
    {
        public Register()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because Content only exists once the XAML has been
            // loaded.
            UniPage.SetGlobalControls(Content);
        }

        async void Invia_Clicked(object sender, EventArgs e)
        {
            // An invalid email stops here, before the confirmation and the request, and leaves the
            // page open for correction.
            if (!Utility.isEmail(Email.Text))
            {
                await DisplayAlert("Email errata", "Per favore inserire un email valida.", "OK");
                return;
            }
            bool answer = await DisplayAlert("Registrazione", "Confermi la registrazione con nome '" + Name.Text +"' e email '" + Email.Text + "' ?", "Sì", "No");
            if (answer)
            {
                Models.GeneralResponse response = await Services.DataStore.Register(this, Name.Text, Email.Text, "---");
                if (response.isOK)
                {
                    await DisplayAlert("Richiesta di registrazione confermata", "La sua richiesta è stata inoltrata. \r\nAppena confermata la registrazione le sarà inviata una mail di conferma.", "OK");                    
                }
                else
                {
                    await DisplayAlert("Errore nel processo di registrazione", "La sua richiesta non è andata a buon fine. \r\nPer favore ritentare in un secondo momento.", "OK");
                }
                // Closes the page whether the request succeeded or failed. Answering "No" skips
                // this, so the page stays open.
                await Navigation.PopModalAsync();
            }
        }

        async void Esci_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
