// Stand-in for Xamarin.Essentials' Connectivity and NetworkAccess: written from the app's caller
// (Services/RestAPI.cs reads Connectivity.NetworkAccess and compares it with NetworkAccess.None).
// The value is the phone's network state: Internet, or None while the device console has set the
// phone offline through SetNetworkAccess.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        static volatile bool offline;

        public static NetworkAccess NetworkAccess
        {
            get { return offline ? NetworkAccess.None : NetworkAccess.Internet; }
        }

        // Called by the device console ("network on|off"): None switches the phone offline,
        // anything else brings it back online.
        public static void SetNetworkAccess(NetworkAccess access)
        {
            offline = access == NetworkAccess.None;
        }
    }
}
