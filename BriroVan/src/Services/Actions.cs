/*
 * Runs a check-in for a booking. Unless called in instant mode, it first asks the user to confirm:
 * either a PIN prompt that repeats until the entry matches the booking's PIN, or a yes/no alert.
 * It then sends the booking's unique id and resource id to the "calendarcheckin" REST call. It
 * returns true only when the HTTP status is OK and the first entry of the reply has response "OK".
 * In instant mode every dialog is skipped, so the caller learns the outcome only from the return
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using BriroVan.Models;

namespace BriroVan.Services
{
    public class Actions
    {
        public async static Task<bool> CheckIn(Page Pg, BookingItem item, bool Instant = false)
        {
            if (!Instant)
            {
                if (!item.CHECKIN_VISIBLE)
                    return false;

                // In PIN mode the first prompt asks for the PIN and each later prompt reports a
                // wrong PIN. The loop exits only on an exact string match with item.PIN. A
                // cancelled prompt returns null, which ends the check-in with false.
                if (item.FLG_PIN_MAIL == Constants.FLG_PIN_MAIL_PinInverso)
                {
                    string pin = null;
                    do
                    {
                        pin=await Pg.DisplayPromptAsync("Check In", (pin == null ? "Please enter your PIN for " + $"{item.RESOURCENAME}" : "WRONG PIN: Try again\n"), "OK", "Cancel", null, -1, Keyboard.Numeric, "");
                        if (pin == null)
                            return false;
                    }
                    while (pin != item.PIN);

                }
                else if (!await Pg.DisplayAlert("Check In", $"Vuoi effettuare il CHECK-IN di {item.RESOURCENAME}?", "Sì", "No"))
                    return false;

                // The flag is read again after the dialogs, so a check-in that stopped being
                // available while the user was answering is refused.
                if (!item.CHECKIN_VISIBLE)
                {
                    await Pg.DisplayAlert("Check In", "Il check in non è più disponibile", "OK");
                    return false;
                }

            }
               

            var parameter = new Dictionary<string, string>()
             {
                { "uniqueid", item.UNIQUEID},
                { "resourceid", item.RESOURCEID}
             };

            var call = await RestAPI.RestCallAsync(Pg, "calendarcheckin", parameter);

            // A status other than OK ends the check-in here, without reading the body.
            if (call.Status != System.Net.HttpStatusCode.OK)
            {
                if (!Instant)
                    await Pg.DisplayAlert("Attenzione!", "Check-in non eseguito.", "OK");
                return false;
            }

            // The body is read as a list of GeneralResponse, and only its first entry decides
            // success.
            var rootResults = JsonConvert.DeserializeObject<List<GeneralResponse>>(call.Value);
            var result = rootResults.FirstOrDefault();

            if (result.response == "OK")
            {
                if (!Instant)
                    await Pg.DisplayAlert("Checked in", "Check-in eseguito!", "OK");

                return true;

            }

            if (!Instant)
                await Pg.DisplayAlert("Attention!", "Check-in non eseguito!", "OK");

            return false;

        }
    }
}
