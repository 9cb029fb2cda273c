// Stand-in for Shiny 1.x Notifications (Shiny.Notifications): a sent notification goes into the
// phone's tray and is handed to the registered INotificationDelegate; opening it from the tray
// hands it on as an entry.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Shiny.Notifications;

namespace Shiny.Notifications
{
    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public IDictionary<string, string> Payload { get; set; }
    }

    public class NotificationResponse
    {
        public NotificationResponse(Notification notification) { Notification = notification; }
        public Notification Notification { get; }
    }

    public interface INotificationDelegate
    {
        Task OnEntry(NotificationResponse response);
        Task OnReceived(Notification notification);
    }
}

namespace Shiny
{
    public static class ShinyNotifications
    {
        /// <summary>The phone's notification tray.</summary>
        public static ObservableCollection<Notification> Tray { get; } = new ObservableCollection<Notification>();

        public static Task Send(Notification notification)
        {
            Tray.Add(notification);
            return ShinyHost.Resolve<INotificationDelegate>()?.OnReceived(notification) ?? Task.CompletedTask;
        }

        /// <summary>The user opens a notification from the tray.</summary>
        public static Task Open(Notification notification)
        {
            Tray.Remove(notification);
            return ShinyHost.Resolve<INotificationDelegate>()?.OnEntry(new NotificationResponse(notification)) ?? Task.CompletedTask;
        }
    }

    public static class NotificationServiceCollectionExtensions
    {
        public static void UseNotifications<TDelegate>(this IServiceCollection services)
            where TDelegate : class, INotificationDelegate
            => services.AddSingleton<INotificationDelegate, TDelegate>();
    }
}
