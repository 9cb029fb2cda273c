/*
 * Builds a booking start page that, each time it appears, fetches the resource types from the data
 * store and shows one tappable white tile per type inside StackScrollView2. Tapping a tile pushes
 * BookingStepOne with that type's kind, room type and class. After the tiles are built, a fresh
 * ResourceItemsViewModel becomes the binding context and its load command runs. Any exception
 * during this work shows a localized generic alert and is then logged. Leaving the page stops the
 * Bluetooth scan.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.Models;
using BriroVan.Views;
using BriroVan.ViewModels;
using BriroVan.Helpers;
using DorvaLinCommon.Bluetooth;

namespace BriroVan.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BookingHome : ContentPage
	{
	    /// <summary>
	    /// Replaced with a new instance on every appearance, so it holds no state across visits.
	    /// </summary>
	    ResourceItemsViewModel viewModel;

        public BookingHome()
		{			
			InitializeComponent();
            // Must follow InitializeComponent, because Content is only created by the XAML load.
            UniPage.SetGlobalControls(this.Content);
		}

        /// <summary>
        /// This is async void, so the try/catch below is the only place its exceptions are handled.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            try
            {
                 List<ResourceTypeItem> listResourcesType = await Services.DataStore.GetResourceTypeItemsAsync(this, true);
                
                // Cleared before rebuilding so that repeated appearances do not stack duplicate
                // tiles.
                StackScrollView2.Children.Clear();

                foreach (ResourceTypeItem resourcetype in listResourcesType)
                {

                    StackLayout stackrow = new StackLayout
                    {
                        BackgroundColor = Color.White,
                        WidthRequest = 120,
                        HeightRequest = 150,
                        Orientation = StackOrientation.Horizontal
                    };

                    stackrow.Children.Add(new Image
                    {
                        Source = resourcetype.ICON_KEY.Replace("type-", "") + "black.png",
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = 50
                    });

                    stackrow.Children.Add(new Label
                    {
                        Text = resourcetype.RESOURCES_KIND == "PARK" ? "Accesso" : "Prenota",
                        TextColor = Color.FromHex("e11b22"),
                        FontFamily = (OnPlatform<string>)App.Current.Resources["ArialBdFont"],
                        HorizontalOptions = LayoutOptions.Center
                    });

                    stackrow.Children.Add(new Label
                    {
                        Text = resourcetype.RESOURCES_KIND.ToUpper(),
                        TextColor = Color.Black,
                        FontFamily = (OnPlatform<string>)App.Current.Resources["ArialBdFont"],
                        FontSize = 12,
                        HorizontalOptions = LayoutOptions.Center
                    });


                    Frame frameresource = new Frame()
                    {
                        BackgroundColor = Color.White,
                        BorderColor= Color.FromHex("dedede"),
                        Margin = new Thickness(1, 2, 1, 1),
                        Content = stackrow
                    };

                    // Each tile gets its own recognizer whose handler captures this iteration's
                    // resourcetype, so a tap opens the booking flow for that tile's kind, room
                    // type and class.
                    TapGestureRecognizer ItemTap = new TapGestureRecognizer(); // assegna evento al click sulla cella
                    ItemTap.Tapped += async (sender, e) =>
                    {
                            await App.PushAsync(new BookingStepOne(resourcetype.RESOURCES_KIND, resourcetype.ROOMTYPE, resourcetype.RESOURCES_CLASS));
                    };
                    stackrow.GestureRecognizers.Add(ItemTap);

                    StackScrollView2.Children.Add(frameresource);
                }


                // Set only after all tiles are built. If an exception occurs earlier, the catch
                // runs instead and no new view model is bound.
                BindingContext = viewModel = new ResourceItemsViewModel();
                viewModel.LoadItemsCommand.Execute(null);
            }
            catch (Exception ex)
            {
                // The alert is awaited first, so the exception is logged only after the user
                // dismisses it.
                await DisplayAlert(DependencyService.Resolve<Interfaces.ILocalized>().GetString("ALERT"), DependencyService.Resolve<Interfaces.ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                LogApp.CallwsLog(ex, "BookingHome - OnAppearing");
            }
        }


        protected override void OnDisappearing()
        {
            DorvaLinCommon.Bluetooth.BlueTooth.StopScan();

            base.OnDisappearing();
        }
    }
}
