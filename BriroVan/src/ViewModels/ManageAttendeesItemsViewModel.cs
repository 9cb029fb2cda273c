/*
 * Edits a booking's attendee list. The constructor copies the given attendees into a new
 * collection, so removals and additions change that copy and not the caller's list. The add
 * command turns an address book entry into an attendee, and the remove command drops the tapped
 * attendee.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;


using Xamarin.Forms;

using BriroVan.Models;

namespace BriroVan.ViewModels
{
    public class ManageAttendeesItemsViewModel : DorvaLinCommon.Models.BaseModel
    {
        public ObservableCollection<AttendiesItem> ItemAttendeesBooking { get; set; }
        public ObservableCollection<AddressBookItem> ItemAttendeesAddressBook { get; set; }
        public System.Windows.Input.ICommand ClickRemoveAttendees { get; private set; }
        public Command ClickAddAttendees { get; private set; }
        public bool AllowEdit { get; set; }

        public ManageAttendeesItemsViewModel(bool allowedit, IList<AttendiesItem> itemAttendeesBooking)
        {
            Title = "Manage Attendees";

            // The commands only read ItemAttendeesBooking when they run, and by then the
            // constructor has already assigned it.
            ClickRemoveAttendees = new Command(e =>
            {
                ItemAttendeesBooking.Remove(e as AttendiesItem);
            });

            ClickAddAttendees = new Command(e =>
            {
                var attendeefrompab = e as AddressBookItem;
                // Duplicates are detected by FULLNAME only, so an entry whose name is already
                // listed is ignored even if its email differs. EMAILS is copied into EMAIL as it
                // is.
                if (ItemAttendeesBooking.Any(a => a.FULLNAME == attendeefrompab.FULLNAME))
                    return;
                ItemAttendeesBooking.Add(
                    new AttendiesItem()
                    {
                        FULLNAME = attendeefrompab.FULLNAME,
                        EMAIL = attendeefrompab.EMAILS,
                        SIPADDRESS = attendeefrompab.SIPADDRESS
                    });
            });

            ItemAttendeesAddressBook = new ObservableCollection<AddressBookItem>();
            ItemAttendeesBooking = new ObservableCollection<AttendiesItem>();
            AllowEdit = allowedit;

            foreach (var attendee in itemAttendeesBooking)
            {
                ItemAttendeesBooking.Add(attendee);
            }
        }
    }
}
