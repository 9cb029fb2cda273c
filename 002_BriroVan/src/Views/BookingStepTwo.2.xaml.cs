using Xamarin.Forms;
using Syncfusion.SfSchedule.XForms;

using Xamarin.Forms.Xaml;
using BriroVan.ViewModels;
using BriroVan.Models;



namespace BriroVan.Views
{
	/// <summary>
	/// Gestisce la creazione/modifica delle prenotazioni.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BookingStepTwo : ContentPage
	{
		/// <summary>
		/// Every page instance binds to App.Locator's single BookingInfoViewModel, so bookings
		/// opened one after another share that state.
		/// </summary>
		public BookingStepTwo()
		{			
			InitializeComponent();
			// Set after InitializeComponent so the XAML bindings resolve against this view model
			// once the controls exist.
			this.BindingContext = App.Locator.BookingInfoViewModel;
		}
	}
}
