/*
 * Describes one service a resource offers and is the element type of BookingResourceItem.services.
 * The offered quantity comes as a string while REQUIRED_QUANTITY is an int. IsChecked and the
 * built icon image are client-side only and excluded from serialization.
 */
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace BriroVan.Models
{
    public class ServicesItem
    {
        public string RESOURCEID                          { get; set; }
        public string SERVICES_ID                         { get; set; }
        public string SERVICES_QUANTITY                   { get; set; }
        public int    REQUIRED_QUANTITY                   { get; set; }  // 0 se non obbligatorio
        public bool   VISIBLE_QUANTITY                    { get; set; }

        public string SERVICES_NOTE                       { get; set; }
        public string SERVICES_DESC                       { get; set; }
        public string SERVICE_ICON                        { get; set; }
        public string SERVICES_TYPE                       { get; set; }
        [IgnoreDataMember]
        public ImageSource SERVICE_ICON_IMAGE             { get; set; }

        [IgnoreDataMember]
        public bool IsChecked                             { get; set; }
    }
}
