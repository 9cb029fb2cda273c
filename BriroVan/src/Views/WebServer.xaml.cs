/*
 * Asks for a web server name, seeded from App.Current.WebServer and labelled with localized
 * strings. Connect alerts if the name is empty; otherwise it calls RestAPI.ConnectAsync and
 * switches to the login page on success.
 */
using System;

using Xamarin.Forms;
using BriroVan.Models;
using BriroVan.Interfaces;
using Xamarin.Forms.Xaml;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebServer : ContentPage
    {
        public WebServerItem WebServerItem { get; set; }
        public WebServer()
        {
            InitializeComponent();
            WebServerItem = new WebServerItem
            {
                NameWebServer = App.Current.WebServer,
                WEBSERVER_FIELD_NAMEWEBSERVER_PLACEHOLDER = DependencyService.Resolve<ILocalized>().GetString("WEBSERVER_FIELD_NAMEWEBSERVER_PLACEHOLDER"),
                WEBSERVER_BUTTON_CONNECT_LABEL = DependencyService.Resolve<ILocalized>().GetString("WEBSERVER_BUTTON_CONNECT_LABEL")
            };
            // The page is its own binding context, so XAML binds through the WebServerItem
            // property.
            BindingContext = this;
        }

        async void Connect(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(WebServerItem.NameWebServer))
            {
                await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("WEBSERVER_ALERT_REQUIRED"), "OK");
            }
            else if (await Services.RestAPI.ConnectAsync(this, WebServerItem.NameWebServer))
            {
                // Replacing MainPage drops this page instead of pushing, so the user cannot
                // navigate back to it; a failed connect leaves the page unchanged.
                App.Current.MainPage = new Login(false);
            }
        }
    }
}
