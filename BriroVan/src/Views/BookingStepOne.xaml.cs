/*
 * Runs the first step of a booking: it keeps the search criteria it is given, builds a
 * ResourceFilterItemsViewModel over them and reloads the matching items whenever a date, time,
 * capacity or location filter changes. Every reload goes through RefreshItemsAsync, which runs the
 * view model's load command with the optional action set in OnAppearing. One shared popup serves
 * both location choice and recurrence. Its Closed handler uses IsPopupLocation and Accepted to
 * decide whether to commit or roll back choices, and RecurseChkChanged records how the recurrence
 * popup was opened.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.ViewModels;
using System.Runtime.CompilerServices;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingStepOne : ContentPage
    {
        private ResourceFilterItemsViewModel viewModel;
        private string resourcekind;
        private string resourceclass;
        private string roomtype;
        private string resourceid;
        private Models.FindBookingResourceItem itemfindresource;
        private Action action;
        /// <summary>
        /// True when checking chkRecursive opened the recurrence popup, and false when
        /// Recurse_Tapped opened it; popup_Closed unchecks the box on cancel only in the first
        /// case.
        /// </summary>
        private bool RecurseChkChanged = false;

        public BookingStepOne(string RESOURCES_KIND, string ROOMTYPE, string RESOURCES_CLASS, string RESOURCE_ID = null, Models.FindBookingResourceItem ItemFindResource = null)
        {
            try
            {
                resourcekind = RESOURCES_KIND;
                roomtype = ROOMTYPE;
                resourceclass = RESOURCES_CLASS;
                resourceid = RESOURCE_ID;
                itemfindresource = ItemFindResource;
                InitializeComponent();
                UniPage.SetGlobalControls(popup.Content);
                popup.IsSingleLocation = roomtype == "L";
                popup.Closed += popup_Closed;
                // itemfindresource is passed by ref, so the view model can replace the instance
                // this field holds, and OnAppearing works on whatever it holds afterwards.
                BindingContext = viewModel = new ResourceFilterItemsViewModel(ref itemfindresource, resourcekind, roomtype, resourceclass, resourceid);
                popup.Show();
                popup.Dismiss();
            }
            catch (Exception ex)
            {
                Helpers.LogApp.CallwsLog(ex, "BookingStepOne");
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            itemfindresource.RESOURCE_AVAILABLE = true;
            // Locations are loaded only while the list is empty, so later appearances of the page
            // reuse them.
            if (viewModel.Locations.Count == 0)
            {
                await viewModel.LoadLocationsAsync();
            }

            if (resourcekind == "PARK")
            {
                // For parking, once items are loaded and exactly one matches, this page is removed
                // from the stack and BookingPark is opened for that node, so going back skips this
                // step.
                action = async () =>
                {
                    if (viewModel.ListItems.Count == 1)
                    {
                        Navigation.RemovePage(this);
                        await App.PushAsync(new BookingPark(viewModel.ListItems[0].NODE_ID));
                    }
                };
            }
            await RefreshItemsAsync();
            // For room type "L" the end-date row is collapsed to height 0 and the grid is
            // enlarged.
            if (itemfindresource.ROOMTYPE == "L")
            {
                grid.HeightRequest = 600;
                rowEndDate.Height = 0;
            }
        }

        public async void OnChangedDate(object sender, EventArgs e)
        {
            var item = viewModel.FindItem;
            // Pool items are single-day, and an end date before the start is not allowed; for
            // example, a start on the 10th with an end on the 8th sets the end to the 10th.
            if (item.IsPool || item.ENDDATE < item.STARTDATE) item.ENDDATE = item.STARTDATE;
            await RefreshItemsAsync();
        }

        public async void OnChangedTime(object sender, EventArgs e)
        {
            var item = viewModel.FindItem;
            // Whichever side was not edited moves to keep a 30-minute gap: a start moved to 14:00
            // against an end of 13:00 gives an end of 14:30, and an end moved to 09:00 against a
            // start of 10:00 gives a start of 08:30.
            if (item.EndDateTime < item.StartDateTime)
                if (sender == StartTime) item.EndDateTime = item.StartDateTime.AddMinutes(30);
                else item.StartDateTime = item.EndDateTime.AddMinutes(-30);

            await RefreshItemsAsync();
        }

        private async void Filter_Clicked(object sender, EventArgs e)
        {
            // The filter page gets the same FindItem instance, so its edits apply directly to this
            // page's search.
            var filter = new Filter(resourcekind, roomtype, resourceclass,null, viewModel.FindItem);
            await Navigation.PushModalAsync(filter);
        }

        private async void Map_Clicked(object sender, EventArgs e)
        {
            if (viewModel.MapKey != null)
            {
                UniPage.SetWait(true);
                Models.ResourceImageItem map = null;
                try
                {
                    map = await Services.DataStore.GetImagesAsync(this, App.Current.UserProfile.COD_AZIENDA,
                        viewModel.MapKey, null, "ICON");
                }
                catch (Exception ex)
                {
                    Helpers.LogApp.CallwsLog(ex, "BookingStepOne - Map");
                }
                // The wait indicator is cleared even when the fetch failed, because the exception
                // is caught above.
                UniPage.SetWait(false);

                // A failed fetch, a null result or a missing image all end in the same generic
                // alert.
                if (map?.IMGRESOURCE != null)
                    await App.PushAsync(new ShowImage(map.IMGRESOURCE, "Mappa postazione"));
                else
                    await DisplayAlert(DependencyService.Resolve<Interfaces.ILocalized>().GetString("ALERT"),
                             DependencyService.Resolve<Interfaces.ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
            }
        }

        private void Capacity_Tapped(object sender, EventArgs e)
        {
            sfCapacity.IsOpen = true;
        }

        private async void Capacity_OKClicked(object sender, EventArgs e)
        {
            viewModel.SelectedCapacity = sfCapacity.SelectedItem.ToString();
            sfCapacity.IsOpen = false;
            await RefreshItemsAsync();
        }

        /// <summary>
        /// CallerMemberName fills method with the caller's name, so logs read, for example,
        /// "BookingStepOne - OnChangedDate". Only exceptions thrown synchronously by Execute reach
        /// the catch.
        /// </summary>
        async Task RefreshItemsAsync([CallerMemberName] string method = "")
        {
            try
            {
                viewModel.LoadItemsCommand.Execute(action);
            }
            catch (Exception ex)
            {
                await DisplayAlert(DependencyService.Resolve<Interfaces.ILocalized>().GetString("ALERT"),
                         DependencyService.Resolve<Interfaces.ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");

                Helpers.LogApp.CallwsLog(ex, "BookingStepOne - " + method);
            }
        }

        async void popup_Closed(object sender, EventArgs e)
        {
            // In location mode, accepting copies the selection into the accepted set and reloads,
            // while cancelling restores the selection from the accepted set.
            if (popup.IsPopupLocation)
            {
                if (popup.Accepted)
                {
                    viewModel.AcceptedFindLocations.Clear();
                    foreach (var item in viewModel.SelectedFindLocations)
                    {
                        viewModel.AcceptedFindLocations.Add(item);
                    }
                    viewModel.FindLocationsTxtUpdated();
                    popup.Accepted = false;
                    await RefreshItemsAsync();
                }
                else
                {
                    viewModel.SelectedFindLocations.Clear();
                    foreach (var item in viewModel.AcceptedFindLocations)
                    {
                        viewModel.SelectedFindLocations.Add(item);
                    }
                }
            }
            else if (popup.Accepted)
            {
                // Accepted is still true here, so the StateChanged handler does not reopen the
                // popup; resetting it only afterwards keeps that order.
                chkRecursive.IsChecked = true;
                popup.Accepted = false;
            }
            else if (RecurseChkChanged)
            {
                // Cancelling a recurrence popup that the checkbox opened reverts the box to
                // unchecked.
                chkRecursive.IsChecked = false;
            }
        }

        public void OpenFindLocation(object sender, EventArgs e)
        {
            // The location picker opens only when more than one location is possible.
            if (viewModel.IsNotSingle)
                popup.OpenPopup(PopupLayout.PopupModes.Location);
        }

        void chkRecursive_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked == true && !popup.Accepted)
            {
                RecurseChkChanged = true;
                popup.OpenPopup(PopupLayout.PopupModes.Recurse);
            }
        }

        void Recurse_Tapped(object sender, EventArgs e)
        {
            // Opened by tap rather than by the checkbox, so a cancel leaves the checkbox as it is.
            RecurseChkChanged = false;
            popup.OpenPopup(PopupLayout.PopupModes.Recurse);
        }

    }
}
