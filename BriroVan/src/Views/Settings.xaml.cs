/*
 * Backs a settings page with a remember-login switch, a logout action, navigation to the privacy
 * page and a hidden five-tap command. The switch and logout handlers read and write shared state
 * on App.Current and its persisted Properties. The Init flag is raised while the constructor
 * assigns the binding context, so a Toggled event during that assignment only mirrors the value
 * into RememberLogin. Logout clears the credentials, saves them and replaces the main page with
 * Login.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.Helpers;
using BriroVan.Interfaces;
using BriroVan.ViewModels;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {

        /// <summary>
        /// True only while the constructor sets BindingContext.
        /// </summary>
        private bool Init = false;
        public Settings()
        {
            InitializeComponent();
            Init = true;
            BindingContext = new SettingsItemViewModel();
            Init = false;
        }

        private void remember_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // Always mirrored, even during construction, so App.Current matches the bound
                // switch.
                App.Current.RememberLogin = remember.IsToggled;
                if (!Init)
                {
                    if (remember.IsToggled)
                    {
                        // Credentials are stored encrypted only when the switch is turned on,
                        // while turning it off just saves the current properties.
                        App.Current.Properties["user"] = Encription.Encrypt(App.Current.User);
                        App.Current.Properties["password"] = Encription.Encrypt(App.Current.Password);
                    }
                    App.Current.SavePropertiesAsync();
                    DisplayAlert("Info", "Impostazione salvata", "OK");
                }

            }
            catch (Exception ex)
            {
                DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                LogApp.CallwsLog(ex, "remember_Toggled");
            }
        }

        private async void Esci_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Attenzione!", "Vuoi disconnettere il tuo utente?", "Sì", "No");
            if (answer == false)
            {
                return;
            }

            // clear user/pwd                
            App.Current.Properties["user"] = App.Current.User = "";
            App.Current.Properties["password"] = App.Current.Password = "";
            App.Current.Properties["rememberlogin"] = App.Current.RememberLogin = false;
            // Awaited before leaving the page so the cleared values are saved first.
            await App.Current.SavePropertiesAsync();
            App.Current.LoggedIn = false;


            Application.Current.MainPage = new Login(false);

        }
        private async void Privacy_Tapped(object sender, EventArgs e)
        {
            await App.PushAsync(new Privacy());
        }

        /// <summary>
        /// MinValue makes the first tap's gap exceed 500 ms, so counting starts at 1.
        /// </summary>
        DateTime LastTap = DateTime.MinValue;
        int Tapcount = 0;
        protected async void Cmd(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // Example: taps at 0, 300, 600, 900 and 1200 ms reach a count of 5 and run doCmd, and
            // any gap over 500 ms resets the count to 1.
            if ((now - LastTap).TotalMilliseconds <= 500)
            {
                Tapcount++;
                if (Tapcount == 5)
                {
                    await App.Current.doCmd(this);
                    return;
                }
            }
            else Tapcount = 1;
            LastTap = now;


        }


    }
}
