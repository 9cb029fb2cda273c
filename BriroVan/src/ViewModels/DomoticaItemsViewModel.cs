/*
 * Holds the automation commands for one resource, given at construction, and offers a command that
 * runs one of them through the data store. The command parameter must be a DomoticaItem, whose
 * CMD_ID is sent together with RESOURCE_ID.
 */
using System.Collections.ObjectModel;

using Xamarin.Forms;

using BriroVan.Models;
using BriroVan.Services;
using BriroVan.Views;

using DorvaLinCommon.Models;

namespace BriroVan.ViewModels
{
    public class DomoticaItemsViewModel : DorvaLinCommon.Models.BaseModel
    {
        public ObservableCollection<DomoticaItem> ItemsDomotica { get; set; }

        public string RESOURCE_ID { get; set; }
        
        public int listDomoticaHeightRequest { get; set; }

        public Command ClickExecuteDomotica
        {
            get
            {
                return new Command(async e =>
                {

                    var Domoticaitem = e as DomoticaItem;
                    var Response = await DataStore.ExecuteCmdDomoticaItemsAsync(page, RESOURCE_ID, Domoticaitem.CMD_ID, true);

                    // Only a response of exactly "OK" counts as success; anything else shows the
                    // failure alert.
                    if (Response.response == "OK")
                        await Application.Current.MainPage.DisplayAlert("Info", "Command Execution completed.", "OK");
                    else
                        await Application.Current.MainPage.DisplayAlert("Attention!", "Command Execution failed.", "OK");
                });
            }
        }

        public DomoticaItemsViewModel(string RESOURCEID)
        {
            ItemsDomotica = new ObservableCollection<DomoticaItem>();
            Title = "Automation commands";

            RESOURCE_ID = RESOURCEID;
        }
    }
}
