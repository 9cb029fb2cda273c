/*
 * Login page that pre-fills its fields from the stored credentials when RememberLogin is set and
 * binds its XAML to itself. Each time it appears it connects to the configured web server, and
 * only on success does it show the register block and, with RememberLogin set, log in
 * automatically. A successful login may start the global beacon scan, then either closes the modal
 * or opens the privacy page or the main tab page. A failed login flags the password field. Five
 * quick taps on the reset control clear the stored settings and return to the server setup page.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using DorvaLinCommon.Bluetooth;

using BriroVan.Models;
using BriroVan.Services;
using BriroVan.Interfaces;

namespace BriroVan.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Login : ContentPage
	{
		public LoginItem LoginItem { get; set; }
		/// <summary>
		/// Chooses what a successful login does: pop the modal stack when true, otherwise change
		/// the main page.
		/// </summary>
		private bool ismodal = false;
		/// <summary>
		/// Starts at MinValue so the first tap always counts as the start of a new sequence.
		/// </summary>
		private DateTime LastTap = DateTime.MinValue;
		private int Tapcount;

		public Login(bool IsModal = false)
		{
			ismodal = IsModal;

			InitializeComponent();

			UniPage.SetGlobalControls(Content);

			LoginItem = new LoginItem()
			{
				Email = App.Current.RememberLogin ? App.Current.User ?? "" : "",
				Password = App.Current.RememberLogin ? App.Current.Password ?? "" : "",
				RememberLogin = App.Current.RememberLogin,

				HttpSpbLogo = App.Current.HttpPribenixLogo,

				LOGIN_FIELD_EMAIL_PLACEHOLDER = DependencyService.Resolve<ILocalized>().GetString("LOGIN_FIELD_EMAIL_PLACEHOLDER"),
				LOGIN_FIELD_PASSWORD_PLACEHOLDER = DependencyService.Resolve<ILocalized>().GetString("LOGIN_FIELD_PASSWORD_PLACEHOLDER"),
				LOGIN_REMEMBER_LABEL = DependencyService.Resolve<ILocalized>().GetString("LOGIN_REMEMBER_LABEL"),
				LOGIN_BUTTON_LOGIN_LABEL = DependencyService.Resolve<ILocalized>().GetString("LOGIN_BUTTON_LOGIN_LABEL")
			};

			// Binding to the page itself lets the XAML reach LoginItem through the page's own
			// property.
			BindingContext = this;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if (await RestAPI.ConnectAsync(this, App.Current.WebServer))
			{
				RegisterBlock.IsVisible = App.Current.RegisterVisible;

				if (App.Current.RememberLogin)
					await DoLogin();
			};
		}

		private async void LoginClick(object sender, EventArgs e)
		{
			await DoLogin();
		}

		private async Task DoLogin()
		{
			int counter = 0;
			// Waits for the notification token, at most four delays of 500 ms (about 2 s),
			// without blocking the calling thread. If the token is still empty, login proceeds
			// with it empty.
			while (string.IsNullOrEmpty(App.Current.NotifyToken) && ++counter < 5)
			{
				// Attendo il Token 
				await Task.Delay(500);
			}

			if (await RestAPI.LoginAsync(this, LoginItem.Email, LoginItem.Password, LoginItem.RememberLogin, App.Current.NotifyToken))
			{
				// Checking IsGlobal keeps a repeated login from starting a second global scan.
				if (App.Current.UseBeacons && !BlueTooth.IsGlobal)
				{
					BlueTooth.StartGlobalScan(
						App.Current.Beacon_Filter,
						App.Current.Beacon_MaxRssi,
						App.Current.Beacon_MaxBlindTime,
						App.Current.EmulateBeaconList
						);
				}

				if (ismodal)
				{
					//Close Modal page
					await Application.Current.MainPage.Navigation.PopModalAsync();
				}
				else
				{
					// Flush lista beacon cached
					BeaconRoomCache.Clear();

					// A flag of "1" pushes Privacy over this page and leaves MainPage as it is.
					if (App.Current.UserProfile.PRIVACY_FLG == "1")
					{
						//Open Modal for accept Privacy
						await Navigation.PushModalAsync(new Privacy());
					}
					else
						Application.Current.MainPage = new OneBookingNavigationPage(new DorvaLinTabPage());
				}
			}
			else
			{
				// Cleared again by password_TextChanged once the user edits the password.
				PasswordLayout.HasError = true;
			}
		}

		/// <summary>
		/// Returning true marks the press as handled, so the page stays open.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			//Disable Android back button
			return true;
		}

		protected void CheckReset(object sender, EventArgs e)
		{
			DateTime Now = DateTime.Now;
			// Each gap of 500 ms or less adds one, and a longer gap restarts at 1; taps at 0, 300,
			// 600, 900 and 1200 ms reach 5 and trigger the reset.
			if ((Now - LastTap).TotalMilliseconds > 500)
				Tapcount = 1;
			else
			{
				if (++Tapcount == 5)
				{
					App.Current.Properties.Clear();
					App.Current.WebServer = "";
					Application.Current.MainPage = new WebServer();
					return;
				}
			}
			LastTap = Now;
		}

		void email_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
			// An empty field is not flagged; only non-empty text that fails Utility.isEmail is.
			EmailLayout.HasError = (email.Text.Length != 0 && !Utility.isEmail(email.Text));

			//If email empty, then not apply any error message
			if (email.Text.Length == 0 && !EmailLayout.HasError) EmailLayout.UnfocusedColor = Color.FromHex("7ab800");
		}

		void password_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			//Disabled button when password is empty
			btnlogin.StyleClass = new List<string>() { password.Text.Length == 0 ? "btnoff" : "btnon" };
			PasswordLayout.HasError = false;
		}

		async void Register(object sender, EventArgs e)
		{
			await Navigation.PushModalAsync(new Register());
		}
	}
}
