using System;
using Firebase.Messaging;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.App;
using Android;
using System.Collections.Generic;
using Shiny;

namespace BriroVan
{
    /// <summary>
    /// Receives FCM token refreshes and data messages; registered for the Firebase messaging event
    /// so the platform routes pushes here.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class FireBaseMessagingSvc : FirebaseMessagingService
    {
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            SendRegistrationToServer(token);
        }

        void SendRegistrationToServer(string token)
        {
            // Before the app is loaded there is no App to keep it; the load fetches the token itself.
            if (App.Current != null) App.Current.NotifyToken = token;
        }

        public override void OnMessageReceived(RemoteMessage msg)
        {
            base.OnMessageReceived(msg);

            var d = GetMsgData(msg);

            // Only messages with a text for the current server and user, while the app is loaded
            // and signed in, become notifications; others are dropped silently.
            if (App.Current != null && d.GetValueOrDefault("server") == App.Current.WebServer && d.GetValueOrDefault("user") == App.Current.User && App.Current.LoggedIn && d.ContainsKey("text"))
            {
                // Text "Title|Body" gives a title and body; "Body" alone gives no title. Text past
                // a second bar is ignored.
                var txt = d["text"].Split('|');
                var title = txt.Length > 1 ? txt[0] : null;
                var msgtext = txt[txt.Length == 1 ? 0 : 1];

                var n = new Shiny.Notifications.Notification
                {
                    Title = title,
                    Message = msgtext,
                    Payload = d
                };
                ShinyNotifications.Send(n);
            }
        }

        Dictionary<string, string> GetMsgData(RemoteMessage msg)
        {
            // Copies the data so the whole set travels as the notification payload.
            return new Dictionary<string, string>(msg.Data);
        }
	}
}
