/*
 * Lets the user search an address book and edit an attendee list handed in by the caller. The
 * constructor wraps the caller's collection in a view model that becomes the binding context.
 * Search text of three or more characters fills the view model's result list, either from the data
 * store or, when it contains '@', from one row built from the typed text. RefreshAttendees writes
 * the view model's booking attendees back into the caller's collection and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.Helpers;
using BriroVan.Interfaces;
using BriroVan.Models;
using BriroVan.Services;
using BriroVan.ViewModels;
using System.Collections;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageAttendees : ContentPage
    {
        ManageAttendeesItemsViewModel viewModel;
        private ObservableCollection<AttendiesItem> ListAttendees;
        public string ListTitle { get; set; }

        /// <summary>
        /// Title replaces the page title only when given. Any exception is logged and swallowed, so
        /// the page can still appear without a binding context.
        /// </summary>
        public ManageAttendees(ObservableCollection<AttendiesItem> listAttendees, bool allowEdit, string Title = null, string ListTitle = null)
        {
            InitializeComponent();
            try
            {
                ListAttendees = listAttendees;
                viewModel = new ManageAttendeesItemsViewModel(allowEdit, ListAttendees);
                if (Title != null)
                    this.Title = Title;
                this.ListTitle = ListTitle ?? "Partecipanti aggiunti";
                // ListTitle raises no change notice by itself, so this call sends one after it is
                // set.
                OnPropertyChanged("ListTitle");
                BindingContext = viewModel;
             }
            catch (Exception e)
            {
                LogApp.CallwsLog(e, "ManageAttendees - BookingDetail");
            }

        }
        async void OnChangedFind(System.Object sender, System.EventArgs e)
        {
            // Text shorter than three characters skips the search and empties the result list.
            if (entryFind.Text.Length >= 3)
            {
                IsBusy = true;
                try
                {
                    IEnumerable<AddressBookItem> ListAddressBook;
                    if (entryFind.Text.Contains('@') == false)
                    { 
                        ListAddressBook = await DataStore.FindAddressBookItemsAsync(this, entryFind.Text.Trim(), true);
                    }
                    else
                    {
                        List<AddressBookItem> listEmail = new List<AddressBookItem>();
                        listEmail.Add(new AddressBookItem { FULLNAME = entryFind.Text.Trim(), EMAILS = entryFind.Text.Trim(), ShowAddButton = Utility.isEmail(entryFind.Text) });
                        ListAddressBook = listEmail;
                    }

                    if (ListAddressBook != null)
                    {
                        // Cleared only once this search has answered, so searches that overlap
                        // do not mix their rows.
                        viewModel.ItemAttendeesAddressBook.Clear();
                        foreach (AddressBookItem a in ListAddressBook)
                        {
                            viewModel.ItemAttendeesAddressBook.Add(a);
                        }

                        // Setting the source to null first makes the list view bind to the
                        // collection again.
                        ItemsAttendeesAddressBookListView.ItemsSource = null;
                        ItemsAttendeesAddressBookListView.ItemsSource = viewModel.ItemAttendeesAddressBook;
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert(DependencyService.Resolve<ILocalized>().GetString("ALERT"), DependencyService.Resolve<ILocalized>().GetString("ALERT_MSG_ERROR_GENERIC"), "OK");
                    LogApp.CallwsLog(ex, "ManageAttendees - OnChangedFind");
                    // The finally block still resets IsBusy after this return.
                    return;
                }
                finally
                {
                    IsBusy = false;
                }
            }
            else
            {
                viewModel.ItemAttendeesAddressBook.Clear();
            }

        }

        async void RefreshAttendees(System.Object sender, System.EventArgs e)
        {
                // The caller's collection is refilled in place rather than replaced, so the caller
                // sees the edited list through the reference it passed in.
                ListAttendees.Clear();
                foreach (AttendiesItem item in viewModel.ItemAttendeesBooking)
                {
                    ListAttendees.Add(item);
                }
                await Navigation.PopAsync();
        }

        void OnClearFind(object sender, EventArgs e)
        {
            entryFind.Text = "";
        }
    }
}
