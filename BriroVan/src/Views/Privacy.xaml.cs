/*
 * Shows the privacy policy and records the user's acceptance of it. Each time the page appears, it
 * fetches the policy HTML through "getprivacy", wraps it in privacyItem and binds the page to
 * itself. The accept button is enabled a second later and is shown only while the page is on the
 * modal stack. Accept posts "updateprivacy" and reads the first GeneralResponse. If that response
 * is "OK", it replaces the application's main page. Failures show localized alerts, and exceptions
 * are logged.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using BriroVan.Helpers;
using BriroVan.Interfaces;
using BriroVan.Models;
using BriroVan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVan.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Privacy : ContentPage
	{
		public Privacy ()
		{
			InitializeComponent ();

            
        }

        /// <summary>
        /// Sent as the dockey parameter of the getprivacy call.
        /// </summary>
        const string dockey = "privacy";

        #region PROPERTIES

        /// <summary>
        /// The XAML reads the web view source and the button label from this object once
        /// BindingContext is this page.
        /// </summary>
        public PrivacyItem privacyItem
        {
            get; set;
        }

        public List<GeneralResponse> results { get; set; }
        public GeneralResponse result { get; set; }

        #endregion

        #region METHODS
        /// <summary>
        /// The fetch runs on every appearance, so the policy is reloaded each time the page is
        /// shown; exceptions are caught and logged here.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                var htmlSource = new HtmlWebViewSource();
                var parameters = new Dictionary<string, string>();
                parameters.Add("dockey", dockey);
                var response = await RestAPI.RestCallAsync(this, "getprivacy", parameters);
                // A non-OK status shows an alert and returns before anything is bound, so no
                // policy is displayed.
                if(response.Status != HttpStatusCode.OK)
                {
                    await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("PRIVACY_ALERT_UPLOAD_PRIVACY_FAILED"), "OK");
                    return;
                }
                // The response body is used directly as the page's HTML.
                htmlSource.Html = response.Value;

                privacyItem = new PrivacyItem {
                    SourceWebView = htmlSource,
                    AccepetPravacy = "",
                    PRIVACY_BUTTON_ACCEPT_LABEL = DependencyService.Resolve<ILocalized>().GetString("PRIVACY_BUTTON_ACCEPT_LABEL")
                }; 

                // These are plain auto-properties with no change notification, so the context is
                // set only after privacyItem is built for the bindings to see its values.
                BindingContext = this;

                // The button is enabled only 1000 ms after the content is bound.
                await Task.Delay(1000);
                BtnAccept.IsEnabled = true;
                // Shown only where the policy must be accepted: the modal page opened after login.
                BtnAccept.IsVisible = Navigation.ModalStack.Contains(this);
            }
            catch (Exception ex)
            {
                LogApp.CallwsLog(ex, nameof(Privacy));
            }
        }

        /// <summary>
        /// Handles the accept button; the request carries no parameters.
        /// </summary>
        private async void Accept(object sender, EventArgs e)
        {
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                var response = await RestAPI.RestCallAsync(this, "updateprivacy", parameters);

                if (response.Status != HttpStatusCode.OK)
                {
                    await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("PRIVACY_ALERT_ACCEPT_FAILED"), "OK");
                    return;
                }

                // The body must be a JSON array. An empty array leaves result null, and reading
                // result.response then throws, which lands in the catch below.
                results = JsonConvert.DeserializeObject<List<GeneralResponse>>(response.Value);
                result = results.FirstOrDefault();
                if (result.response == "OK")
                {
                    await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("INFO"), DependencyService.Resolve<ILocalized>().GetString("PRIVACY_ALERT_ACCEPT_SUCCESS"), "OK");

                    // Replacing MainPage discards the current navigation, including this modal
                    // page.
                    Application.Current.MainPage = new OneBookingNavigationPage(new DorvaLinTabPage());
                }
                else
                {
                    await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("PRIVACY_ALERT_ACCEPT_FAILED"), "OK");
                }
                
            }
            catch(Exception ex)
            {
                // Any exception, including a deserialization error, gets the generic alert and is
                // logged under "Accept".
                await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                LogApp.CallwsLog(ex, nameof(Accept));
            }
        }


        #endregion
    }
}
