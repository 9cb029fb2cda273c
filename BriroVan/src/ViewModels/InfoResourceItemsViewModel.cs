/*
 * Holds one found resource with its services and images for an info page. The services list starts
 * empty. IsPool and IsNotPool read the resource's room type, where "L" marks a pool.
 */
using System.Collections.ObjectModel;

using Xamarin.Forms;

using BriroVan.Models;
using BriroVan.Interfaces;
using BriroVan.Services;

using DorvaLinCommon.Models;

namespace BriroVan.ViewModels
{
    public class InfoResourceItemsViewModel : DorvaLinCommon.Models.BaseModel
    {
   
        public ResourceFindItem InfoResource { get; set; }
        public ObservableCollection<ServicesItem> ItemServices { get; set; }
        public ImageSource RESOURCE_IMAGE { get; set; }
        public ImageSource RESOURCE_MAPS { get; set; } 

        public int listServicesHeightRequest { get; set; }

        public InfoResourceItemsViewModel(ResourceFindItem _InfoResource)
        {
            Title = DependencyService.Resolve<ILocalized>().GetString("LISTMYBOOKING_TITLE_PAGE");

            InfoResource = _InfoResource;
            ItemServices = new ObservableCollection<ServicesItem>();
        }

        /// <summary>
        /// Every other room type, including null, counts as not a pool.
        /// </summary>
        public bool IsPool => InfoResource.ROOMTYPE == "L";
        public bool IsNotPool => InfoResource.ROOMTYPE != "L";
    }
}
