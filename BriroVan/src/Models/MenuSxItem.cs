/*
 * Holds the side menu label texts for new booking, my bookings and settings.
 */
namespace BriroVan.Models
{
    public class MenuSxItem
    {

        public string MENU_SX_LABEL_NEW_BOOKING { get; set; }
        public string MENU_SX_LABEL_MY_BOOKING { get; set; }

        public string MENU_SX_LABEL_SETTINGS { get; set; }

    }
}
