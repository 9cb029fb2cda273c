/*
 * Holds conference items for a resource and offers a command that asks the data store to call one
 * of them. The command receives the tapped ConferenceItem as its parameter and sends its
 * RESOURCEID and UNIQUEID. It shows a success alert only when the response text is exactly "OK";
 * any other response shows a failure alert.
 */
using System.Collections.ObjectModel;

using Xamarin.Forms;

using BriroVan.Models;
using BriroVan.Services;
using BriroVan.Views;

using DorvaLinCommon.Models;

namespace BriroVan.ViewModels
{
    public class ConferenceItemsViewModel : DorvaLinCommon.Models.BaseModel
    {
        public ObservableCollection<ConferenceItem> ItemsConferance { get; set; }

        public string RESOURCE_ID { get; set; }
        
        public int listConferencesHeightRequest { get; set; }

        public Command ClickCallConference
        {
            get
            {
                return new Command(async e =>
                {

                    var conferenceitem = e as ConferenceItem;
                    // The item's own RESOURCEID is sent here, not the RESOURCE_ID property of this
                    // view model.
                    var Response = await DataStore.CallConferenceItemsAsync(page, conferenceitem.RESOURCEID, conferenceitem.UNIQUEID, true);

                    if (Response.response == "OK")
                        await Application.Current.MainPage.DisplayAlert("Info", "Call Conferance Execution completed.", "OK");
                    else
                        await Application.Current.MainPage.DisplayAlert("Attention!", "Call Conferance Execution failed.", "OK");
                });
            }
        }

        public ConferenceItemsViewModel(Page page)
            : base(page)
        {
            ItemsConferance = new ObservableCollection<ConferenceItem>();
            Title = "Call Conference";
        }
    }
}
