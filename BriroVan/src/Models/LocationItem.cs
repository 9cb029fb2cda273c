/*
 * A location node in the resource filter. It keeps the ResourceFilterItemsViewModel passed to its
 * constructor as a fixed Parent, and ChildLocations stays null until assigned.
 */
using System.Collections.ObjectModel;
using DorvaLinCommon.Models;
using BriroVan.ViewModels;

namespace BriroVan.Models
{
    public class LocationItem : BaseModel
    {
        public LocationItem(ResourceFilterItemsViewModel parent)
        {
            Parent = parent;
        }

        public string RESOURCEID { get; set; }
        public string RESOURCE_OULOCATION { get; set; }
        public ResourceFilterItemsViewModel  Parent { get; private set; }
        public ObservableCollection<LocationItem> ChildLocations { get; set; }
    }

}
