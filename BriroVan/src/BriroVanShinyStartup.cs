/*
 * Registers Shiny services at startup, a notification delegate for local notifications and the BLE
 * central manager, and exposes one shared channel name.
 */
using BriroVan.Services;
using Microsoft.Extensions.DependencyInjection;
using BriroVan.Models;
using Shiny;
using Shiny.Notifications;

namespace BriroVan
{
    public class BriroVanShinyStartup : ShinyStartup
    {
       
        public static readonly string CHANNEL_ID= "DorleriaOneBooking";

        public override void ConfigureServices(IServiceCollection services)
        {
            services.UseNotifications<NotificationDelegate>();
            services.UseBleCentral();
        }
       
    }
}
