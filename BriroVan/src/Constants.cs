/*
 * Groups constant values shared across the app; the class has no access modifier, so it is
 * internal and reachable only inside this assembly.
 */
namespace BriroVan
{
    class Constants
    {
        public const string DORLERIA_SERVER = "server.example";
        public const int FLG_PIN_MAIL_PinInverso = 2;
        public const string ROOMTYPE_POOL = "L";
        public const string IMAGETARGET_ICON = "ICON";
        public const string RESOURCE_KIND_PARK = "PARK";
    }
}
