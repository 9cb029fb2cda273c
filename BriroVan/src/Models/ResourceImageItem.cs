using Xamarin.Forms;
using System.Runtime.Serialization;

namespace BriroVan.Models
{
    /// <summary>
    /// Raw image keys from the server, with the loaded image sources set locally.
    /// </summary>
    public class ResourceImageItem
    {
        public string IMGRESOURCE { get; set; }

        public string MAPRESOURCE { get; set; }

        [IgnoreDataMember]
        public ImageSource RESOURCE_IMAGE { get; set; }
        [IgnoreDataMember]
        public ImageSource RESOURCE_MAPS { get; set; }
    }
}
