/*
 * Carries one address-book contact as the server sends it, plus ShowAddButton, a display flag that
 * starts true and is left out of serialization.
 */
using System.Runtime.Serialization;

namespace BriroVan.Models
{
    public class AddressBookItem
    {
        public string OWNERID { get; set; }
        public string CONTATCSID { get; set; }
        public string FULLNAME { get; set; }
        public string EMAILS { get; set; }
        public string SIPADDRESS { get; set; }
        public string ORIGIN { get; set; }

        [IgnoreDataMember]
        public bool ShowAddButton { get; set; } = true;
    }
}
