using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

using BriroVan.Models;
using BriroVan.Services;
using BriroVan.Views;
using BriroVan.Interfaces;
using BriroVan.Helpers;

using DorvaLinCommon.Models;

using Shiny;

namespace BriroVan.ViewModels
{
    public class BookingItemsViewModel : DorvaLinCommon.Models.BaseModel
    {
        public ObservableCollection<BookingItem> Items { get; set; }
        public ObservableList<Peripheral> NearBeacons { get; set; }
        public BookingItem Item { get; set; }
        public Command LoadItemsCommand { get; set; }

        #region


        private bool Loaded = false;

        /// <summary>
        /// Parking bookings open the parking page by node; all others open the detail page by
        /// booking and resource id.
        /// </summary>
        public Command ClickManageBookingCommand
        {
            get
            {
                return new Command(async e =>
                {
                    var item = e as BookingItem;
                    if (!item.IsPark)
                        await App.PushAsync(new BookingDetail(item.UNIQUEID, item.RESOURCEID));
                    else
                        await App.PushAsync(new BookingPark(item.NODE_ID, null));
                });
            }
        }

        /// Toolbar gets ugly if this is a binding to list.Count == 0
        /// when the list has content.
        /// Albeit list notifies the collection changed and binding does
        /// reflect the change, so the goal is achieved, but toolbar turns
        /// ugly because it doesn't look at the bound value but it calculates
        /// its previous value? The previous value of list.Count being zero,
        /// the boolean is true, so that is what toolbar yells so that
        /// its enable property is inactive.
        /// Hence: the following two properties to force enableing on/off
        /// when the list is empty or has content.
        public bool NoData => Loaded && Items.Count == 0;
        /// <summary>
        /// Both stay false until the first load succeeds, so neither the empty nor the populated
        /// state shows while loading.
        /// </summary>
        public bool DataPresent => Loaded && Items.Count != 0;

        #endregion

        public BookingItemsViewModel(Page page)
            : base(page)
        {
            Title = DependencyService.Resolve<ILocalized>().GetString("LISTMYBOOKING_TITLE_PAGE");

            Items = new ObservableCollection<BookingItem>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            Item = new BookingItem();
        }

        /// <summary>
        /// The lock only makes the IsBusy test-and-set atomic; the awaited load runs outside it
        /// because await is not allowed inside lock.
        /// </summary>
        object L = new Object();
        async Task ExecuteLoadItemsCommand()
        {
            lock (L)
            {
                // A load already in progress makes this call return at once, so repeated refreshes
                // do not run in parallel.
                if (IsBusy)
                    return;
                IsBusy = true;
            }

            try
            {
                // Cleared before the fetch, so the list stays empty if the fetch throws; the error
                // is only logged.
                Items.Clear();
                var items = await DataStore.GetMyItemsAsync(page);
                foreach (var item in items)
                {
                    Items.Add(item);

                }
                Loaded = true;
                // Raised by hand because both flags are computed and are not tied to Items
                // changes.
                OnPropertyChanged("DataPresent");
                OnPropertyChanged("NoData");
            }
            catch (Exception ex)
            {
                LogApp.CallwsLog(ex, "ExecuteLoadItemsCommand");
            }
            finally
            {
                // Reset in finally so a failed load does not block later refreshes.
                IsBusy = false;
            }
        }
    }
}
