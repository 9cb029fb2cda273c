/*
 * Records the latest Shiny notification in a shared static field, whether it was received or
 * tapped. A page later calls ManageNotification, which takes the stored notification once, clears
 * it, and opens a BookingDetail when the payload has both ids.
 */
using Shiny.Notifications;
using System;
using System.Collections.Generic;
using BriroVan.Helpers;
using BriroVan.Models;
using BriroVan.Views;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace BriroVan.Services
{
    public class NotificationDelegate : INotificationDelegate
    {
        /// <summary>
        /// Shared by every delegate instance and by the static methods; it is cleared each time
        /// ManageNotification runs.
        /// </summary>
        public static Notification LastNotification;
        public Task OnEntry(NotificationResponse response)
        {
            LastNotification = response.Notification;
            return Task.CompletedTask;
            
        }

        public Task OnReceived(Notification notification)
        {
            LastNotification = notification;
            return Task.CompletedTask;
        }

        public static void SetLastNotification(Notification notification)
        {
            LastNotification = notification;
        }

        /// <summary>
        /// Gestisce la notifica di entrata
        /// </summary>
        /// <returns></returns>
        public static bool ManageNotification(Page page)
        {
            if (LastNotification?.Payload != null)
            {
                try
                {
                    IDictionary<string, string> payload = LastNotification.Payload;
                    // Cleared before navigating, so a second call cannot open the same booking
                    // again.
                    LastNotification = null;

                    if (payload.TryGetValue("uniqueid", out string uniqueid) &&
                        payload.TryGetValue("resourceid", out string resourceid))
                    {

                        BookingDetail bookingDetail = new BookingDetail(uniqueid, resourceid);

                        // Navigation is queued on the main thread, so it happens after this method
                        // has already returned true.
                        Device.BeginInvokeOnMainThread(async () => {
                            await App.PushAsync(bookingDetail);
                        });

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogApp.CallwsLog(ex, "ManageNotification");
                }
            }

            // Reached when there is no payload, an id is missing or an exception occurred; in each
            // case false is returned and the notification is dropped.
            LastNotification = null;
            return false;

        }

    }
}
