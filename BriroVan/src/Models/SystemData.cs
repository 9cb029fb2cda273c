/*
 * System options delivered with login, holding only the beacon UUID string.
 */
namespace BriroVan.Models
{
    public class SystemData
    {
        public string Beacon_UUID { get; set; }
    }

}
