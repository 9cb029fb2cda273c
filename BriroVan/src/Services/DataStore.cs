/*
 * Wraps the server's REST endpoints as static async methods that the pages call. Each method
 * builds its own name-to-string parameter dictionary and passes it, with the calling Page, to
 * RestAPI.RestCallAsync, then turns the returned RestAPIResult into model objects. The class keeps
 * no state of its own; a few calls read App.Current settings such as WebServer and UserProfile.
 * Most reads check for HttpStatusCode.OK and otherwise fall back to an empty list, a fresh
 * GeneralResponse or null, depending on the method, so callers must check which one they get.
 * SaveBooking and EditBooking deserialize the response without checking the status first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;

using Xamarin.Forms;

using BriroVan.Models;
using BriroVan.Views;
using BriroVan.Helpers;

using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Shiny;
using Shiny.Notifications;

namespace BriroVan.Services
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing carries over from one call to the next
    /// inside this class.
    /// </summary>
    public class DataStore
    {
        /// <summary>
        /// Sends getprivatemeetings with no parameters. BookingItem.Reset() runs on every call
        /// before the request goes out, and a non-OK status returns an empty list.
        /// </summary>
        public static async Task<IEnumerable<BookingItem>> GetMyItemsAsync(Page callingPage)
        {
            List<BookingItem> BookList = new List<BookingItem>();
            BookingItem.Reset();
            Dictionary<string, string> par = new Dictionary<string, string>();
            var result = await RestAPI.RestCallAsync(callingPage, "getprivatemeetings", par);
            if (result.Status == HttpStatusCode.OK)
            {
                BookList = RestAPI.DeserializeResponse<List<BookingItem>>(result, false);
            }
            return BookList;
        }

        internal static async Task<List<Meeting>> GetAgendaAsync(Page callingPage, string resourceid, string poolid, DateTime startdate, DateTime enddate)
        {
            // Dates use the invariant 14-digit form yyyyMMddHHmmss, so 09:05:00 on the 7th of
            // month 3 ends in "0307090500" whatever the device culture.
            Dictionary<string, string> par = new Dictionary<string, string> { { "RESOURCEID", resourceid }, {"POOLID", poolid}, {"STARTDATE", startdate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}, {"ENDDATE", enddate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)} };
            var result = await RestAPI.RestCallAsync(callingPage, "getresourceagenda", par);
            // A non-OK status gives an empty agenda instead of null, so callers can enumerate the
            // result directly.
            if (result.Status == HttpStatusCode.OK)
            {
                return RestAPI.DeserializeResponse<List<Meeting>>(result, false);
            }
            return new List<Meeting>();
        }

        /// <summary>
        /// Sends an empty parameter set to getuserpreferredresources. Returns the deserialized
        /// list, or an empty list when the status is not OK.
        /// </summary>
        public static async Task<List<ResourceItemList>> GetUserPreferredResourcesItemsAsync(Page callingPage, bool forceRefresh = false)
        {
            Dictionary<string, string> par = new Dictionary<string, string>();
            var result = await RestAPI.RestCallAsync(callingPage, "getuserpreferredresources", par);
            if (result.Status == HttpStatusCode.OK)
            {
                return RestAPI.DeserializeResponse<List<ResourceItemList>>(result, false);
            }
            return new List<ResourceItemList>();
        }
        public static async Task<List<ResourceItemList>> GetBthResourcesItemsAsync(Page callingPage, string[] BTH_TEXT)
        {
            List<ResourceItemList> BthResources = new List<ResourceItemList>();
            // The Bluetooth texts are sent as one pipe-joined value, so ["A","B"] becomes "A|B". A
            // null array makes String.Join throw ArgumentNullException before any request is made.
            Dictionary<string, string> par = new Dictionary<string, string> { { "bth_text", String.Join("|", BTH_TEXT) } };
            var result = await RestAPI.RestCallAsync(callingPage, "getbluetoothresources", par);
            if (result.Status == HttpStatusCode.OK)
            {
                BthResources = RestAPI.DeserializeResponse<List<ResourceItemList>>(result, false);
            }
            return BthResources;
        }

        /// <summary>
        /// Leggi i dati della prenotazione
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="RESOURCEID"></param>
        /// <param name="UNIQUEID"></param>
        /// <returns></returns>
        public static async Task<BookingItemDetails> GetMeetingDetailsAsync(Page CallingPage, string RESOURCEID, string UNIQUEID)
        {

            // Uses the RestCallAsync overload that names App.Current.WebServer and the "mobile/"
            // path explicitly, unlike the shorter overload used by the other reads.
            var result = await RestAPI.RestCallAsync(CallingPage, App.Current.WebServer, "mobile/", "getmeetingdetails", new Dictionary<string, string>
            {
                {"resourceid", RESOURCEID },
                { "uniqueid", UNIQUEID },
            });
            var DetailsResource = RestAPI.DeserializeResponse<BookingItemDetails>(result, false);
            // The recurrence data is read separately from the "recurrence" field of the same
            // response, and it replaces whatever the main deserialization put into Recurrence.
            DetailsResource.Recurrence = RestAPI.Deserialize<RecurrenceData>(result, "recurrence", true, true);
            return DetailsResource;
        }
        /// <summary>
        /// Legge i Partecipanti
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="RESOURCEID"></param>
        /// <param name="UNIQUEID"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<AttendiesItem>> GetMeetingAttendiesItemsAsync(Page CallingPage, string RESOURCEID, string UNIQUEID)
        {
            List<AttendiesItem> GuestsRoom = new List<AttendiesItem>();
            Dictionary<string, string> par = new Dictionary<string, string>()
            {
                {"resourceid", RESOURCEID },
                { "uniqueid", UNIQUEID },
            };
            // Attendees are looked up by both resource and booking id. A non-OK status leaves the
            // empty list created above.
            var result = await RestAPI.RestCallAsync(CallingPage, "getmeetingattendies", par);
            if (result.Status == HttpStatusCode.OK)
            {
                GuestsRoom = RestAPI.DeserializeResponse<List<AttendiesItem>>(result, false);
            }
            return GuestsRoom;
        }
        /// <summary>
        /// Legge il Modello per le risorse
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="RESOURCEID"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ServicesItem>> GetMeetingServicesItemsAsync(Page CallingPage, string RESOURCEID, string UNIQUEID)
        {
            List<ServicesItem> ServicesRoom = new List<ServicesItem>();
            Dictionary<string, string> par = new Dictionary<string, string>()
            {
                {"resourceid", RESOURCEID },
                { "uniqueid", UNIQUEID },
            };
            // Uses the same resourceid and uniqueid pair as the attendee call, but the
            // getmeetingservices endpoint.
            var result = await RestAPI.RestCallAsync(CallingPage, "getmeetingservices", par);
            if (result.Status == HttpStatusCode.OK)
            {
                ServicesRoom = RestAPI.DeserializeResponse<List<ServicesItem>>(result, false);
            }
            return ServicesRoom;
        }

        /// <summary>
        /// Legge le risorse
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="ItemFindResource"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ResourceFindItem>> GetResourceByFilterItemsAsync(
           Page CallingPage, FindBookingResourceItem ItemFindResource)
        {
            List<ResourceFindItem> ResourceList = new List<ResourceFindItem>();

            // This search uses "yyyyMMdd HH:mm" with a space and no seconds, unlike the agenda's
            // 14-digit form. For example, 14:30 on the 7th of month 3 ends in "0307 14:30".
            string start = ItemFindResource.StartDateTime.ToString("yyyyMMdd HH:mm", CultureInfo.InvariantCulture);
            string end = ItemFindResource.EndDateTime.ToString("yyyyMMdd HH:mm", CultureInfo.InvariantCulture);

            // The availability flag is sent as "1" or "0". LOCATION_ID is pipe-joined, so
            // locations ["10","20"] are sent as "10|20".
            Dictionary<string, string> par = new Dictionary<string, string>()
            {
                {"start", start },
                {"end" , end},
                {"flgavailable", ItemFindResource.RESOURCE_AVAILABLE ? "1" : "0"  },
                {"capacity", ItemFindResource.CAPACITY},
                {"locations" , String.Join("|", ItemFindResource.LOCATION_ID)},
                {"resource_kind", ItemFindResource.RESOURCE_KIND},
                {"roomtype" , ItemFindResource.ROOMTYPE},
                {"resource_class", ItemFindResource.RESOURCE_CLASS},
                {"resourceid", ItemFindResource.RESOURCE_ID},
                {"services", ItemFindResource.SERVICES}
            };
            var result = await RestAPI.RestCallAsync(CallingPage, "getuserresources", par);
            if (result.Status == HttpStatusCode.OK)
            {
                return RestAPI.DeserializeResponse<List<ResourceFindItem>>(result, false);
            }
            return ResourceList;
        }

        public static async Task<ResourceFindItem> GetResourceByIdAsync(Page CallingPage, string RESOURCEID, string POOLID)
        {
            ResourceFindItem ResourceList = null;

            Dictionary<string, string> par = new Dictionary<string, string>()
            {
                {"resourceid", RESOURCEID},
                {"poolid" , POOLID },
           };
            var result = await RestAPI.RestCallAsync(CallingPage, "getresourcebyid", par);
            if (result.Status == HttpStatusCode.OK)
            {
                // The server answers with a list, and only its first element is kept. An empty
                // list gives null through FirstOrDefault, the same as the non-OK fallback below.
                return RestAPI.DeserializeResponse<List<ResourceFindItem>>(result, false).FirstOrDefault();
            }
            return ResourceList;
        }

        public static async Task<List<PoolTimeSlot>> GetPoolTimeSlotsAsync(Page CallingPage, string POOLID, string RESOURCEID, DateTime date)
        {
            List<PoolTimeSlot> poolTimeSlots = new List<PoolTimeSlot>();

            Dictionary<string, string> par = new Dictionary<string, string>
            {
                {"date", date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) },
            };

            // Only one id is sent, and POOLID wins when it is set. If both are null, "resourceid"
            // is still added with a null value.
            if (POOLID != null) par.Add("poolid", POOLID);
            else par.Add("resourceid", RESOURCEID);

            var result = await RestAPI.RestCallAsync(CallingPage, "getpooltimeslots", par);
            
            if (result.Status == HttpStatusCode.OK)
            {
                return RestAPI.DeserializeResponse<List<PoolTimeSlot>>(result, false);
            }

            // Returns null instead of an empty list, so callers must test for null before
            // enumerating the slots.
            return null;
        }

        /// <summary>
        /// Leggi le Città, sedi delle risorse
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="ItemFindResource"></param>
        /// <returns></returns>
        public static async Task<List<LocationTreeItem>> GetResourceLocationItemsAsync(Page CallingPage, FindBookingResourceItem ItemFindResource)
        {
            List<LocationTreeItem> LocationResourceItem = new List<LocationTreeItem>();

            // Filters the site tree by the same RESOURCE_KIND and ROOMTYPE used by
            // GetResourceByFilterItemsAsync, so both calls can share one search item.
            var par = new Dictionary<string, string>
            {
                {"resourcetype", ItemFindResource.RESOURCE_KIND },
                {"roomtype", ItemFindResource.ROOMTYPE },
            };

            RestAPIResult result = await RestAPI.RestCallAsync(CallingPage, "getsitetree", par);
            if (result.Status == HttpStatusCode.OK)
            {
                return RestAPI.DeserializeResponse<List<LocationTreeItem>>(result, false);
            }
            return LocationResourceItem;
        }

        public static async Task<List<DomoticaItem>> GetResourceCmdDomoticaItemsAsync(Page CallingPage, string RESOURCEID, bool forceRefresh = false)
        {
            List<DomoticaItem> CmdDomotica = new List<DomoticaItem>();

            var par = new Dictionary<string, string>()
            {
                {"resourceid", RESOURCEID },
            };
            // Lists the room-controller commands available for the resource. A non-OK status
            // returns the empty list.
            RestAPIResult result = await RestAPI.RestCallAsync(CallingPage, "getroomcontrollercmd", par);
            if (result.Status == HttpStatusCode.OK)
            {
                return RestAPI.DeserializeResponse<List<DomoticaItem>>(result, false);
            }
            return CmdDomotica;
        }
        public static async Task<GeneralResponse> ExecuteCmdDomoticaItemsAsync(Page CallingPage, string RESOURCEID, string COMMAND_ID, bool forceRefresh = false)
        {
            List<GeneralResponse> GeneralResponse = new List<GeneralResponse>();
            // When the status is not OK, this default GeneralResponse is what the caller receives.
            GeneralResponse result = new GeneralResponse();
            var par = new Dictionary<string, string>()
            {
                {"resourceid", RESOURCEID },
                { "command_id", COMMAND_ID },
            };
            var resultRESTAPI = await RestAPI.RestCallAsync(CallingPage, "executedomoticacmd", par);
            if (resultRESTAPI.Status == HttpStatusCode.OK)
            {
                // Deserializes Value directly with Newtonsoft instead of the RestAPI helpers and
                // keeps the first element. An empty JSON array makes FirstOrDefault return null.
                GeneralResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GeneralResponse>>(resultRESTAPI.Value);
                result = GeneralResponse.FirstOrDefault();
            }
            return result;
        }

        /// <summary>
        /// Leggi i tipi di Risorse
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        public static async Task<List<ResourceTypeItem>> GetResourceTypeItemsAsync(Page CallingPage, bool forceRefresh = false)
        {
            List<ResourceTypeItem> items = new List<ResourceTypeItem>();

            var par = new Dictionary<string, string>()
            {
            };
            // Sends no filters, so the server returns every resource type it offers.
            var result = await RestAPI.RestCallAsync(CallingPage, "getresourcestype", par);
            if (result.Status == HttpStatusCode.OK)
            {
                return RestAPI.DeserializeResponse<List<ResourceTypeItem>>(result, false);
            }
            return items;
        }
        /// <summary>
        /// Cerca l'immagine precaricata associata alla risorsa
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public static async Task<ResourceImageItem> GetResourceImageAsync(Page CallingPage, string resourceId)
        {

            var par = new Dictionary<string, string>
            {
                {"resourceid", resourceId },
            };

            // The response is a single ResourceImageItem, not a list.
            var result = await RestAPI.RestCallAsync(CallingPage, "getresourceimages", par);
            if (result.Status == HttpStatusCode.OK)
            {
                return RestAPI.DeserializeResponse<ResourceImageItem>(result, false);
            }
            // A non-OK status gives null rather than an empty item.
            return null;
        }
        
        public static async Task<ResourceImageItem> GetImagesAsync(Page CallingPage, string companyid, string imagekey, string mapkey, string target=null)
        {
            // Every key is always sent; when target is left at its default it goes out as a null
            // value.
            var par = new Dictionary<string, string>
            {
                {"companyid", companyid },
                { "imagekey" , imagekey },
                { "mapkey" , mapkey },
                { "target" , target }
            };

            var result = await RestAPI.RestCallAsync(CallingPage, "getimages", par);
            // Uses an early return: a non-OK status gives null, and otherwise the single image
            // item is deserialized.
            if (result.Status != HttpStatusCode.OK)
            {
                return null;
            }
            return RestAPI.DeserializeResponse<ResourceImageItem>(result, false);
        }

        public static async Task<IEnumerable<ServicesItem>> GetResourceFeaturesServicesItemsAsync(Page CallingPage, string RESOURCEID, bool forceRefresh = false)
        {
            List<ServicesItem> ServicesResource = new List<ServicesItem>();
            var par = new Dictionary<string, string>()
            {
                {"resourceid", RESOURCEID }
            };
            // Same request shape as GetResourceServicesItemsAsync, but it asks getfeaturesservices
            // instead of getresourceservices.
            var result = await RestAPI.RestCallAsync(CallingPage, "getfeaturesservices", par);
            if (result.Status == HttpStatusCode.OK)
            {
                ServicesResource = RestAPI.DeserializeResponse<List<ServicesItem>>(result, false);
            }
            return ServicesResource;
        }

        public static async Task<IEnumerable<ServicesItem>> GetResourceServicesItemsAsync(Page CallingPage, string RESOURCEID, bool forceRefresh = false)
        {
            List<ServicesItem> ServicesResource = new List<ServicesItem>();
            var par = new Dictionary<string, string>()
            {
                {"resourceid", RESOURCEID }
            };
            var result = await RestAPI.RestCallAsync(CallingPage, "getresourceservices", par);
            if (result.Status == HttpStatusCode.OK)
            {
                ServicesResource = RestAPI.DeserializeResponse<List<ServicesItem>>(result, false);
            }
            return ServicesResource;
        }

        public static async Task<IEnumerable<ConferenceItem>> GetResourceConferencesItems(Page CallingPage, string UNIQUEID, bool forceRefresh = false)
        {
            List<ConferenceItem> ConferencesResource = new List<ConferenceItem>();
            var par = new Dictionary<string, string>()
            {
                {"uniqueid", UNIQUEID }
            };
            // Conferences are looked up by booking uniqueid alone, with no resource id.
            var result = await RestAPI.RestCallAsync(CallingPage, "getconferences", par);
            if (result.Status == HttpStatusCode.OK)
            {
                ConferencesResource = RestAPI.DeserializeResponse<List<ConferenceItem>>(result, false);
            }
            return ConferencesResource;
        }

        /// <summary>
        /// Ricerca nella Rubrica
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="strFind"></param>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<AddressBookItem>> FindAddressBookItemsAsync(Page CallingPage, string strFind, bool forceRefresh = false)
        {
            List<AddressBookItem> AddressBookList = new List<AddressBookItem>();

            Dictionary<string, string> par = new Dictionary<string, string>()
            {
                {"searchstring", strFind}
            };
            // The search text is passed unchanged as "searchstring" to getspbusercontacts. A
            // non-OK status gives an empty list.
            var result = await RestAPI.RestCallAsync(CallingPage, "getspbusercontacts", par);
            if (result.Status == HttpStatusCode.OK)
            {
                AddressBookList = RestAPI.DeserializeResponse<List<AddressBookItem>>(result, false);
            }
            return AddressBookList;
        }

        /// <summary>
        /// Chiama una Conferenza
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="RESOURCEID"></param>
        /// <param name="UNIQUEID"></param>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        public static async Task<GeneralResponse> CallConferenceItemsAsync(Page CallingPage, string RESOURCEID, string UNIQUEID, bool forceRefresh = false)
        {
            List<GeneralResponse> GeneralResponse = new List<GeneralResponse>();
            GeneralResponse result = new GeneralResponse();
            Dictionary<string, string> par = new Dictionary<string, string>()
            {
                {"resourceid", RESOURCEID},
                {"uniqueid", UNIQUEID },
            };
            var resultRESTAPI = await RestAPI.RestCallAsync(CallingPage, "callconference", par);
            if (resultRESTAPI.Status == HttpStatusCode.OK)
            {
                // Only an OK status is parsed with DeserializeGeneral; otherwise the caller gets
                // the empty GeneralResponse created above.
                result = RestAPI.DeserializeGeneral(resultRESTAPI);
            }
            return result;
        }

        /// <summary>
        /// Leggi i servizi per filtro
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="resource_class"></param>
        /// <param name="resource_type"></param>
        /// <param name="resource_kind"></param>
        /// <param name="capacity"></param>
        /// <param name="location"></param>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ServicesItem>> GetServiceFilterItemsAsync(Page CallingPage, string resource_class, string resource_type,
            string resource_kind, string capacity, string[] location, bool forceRefresh = false)
        {
            List<ServicesItem> ServicesRoom = new List<ServicesItem>();
            Dictionary<string, string> par = new Dictionary<string, string>()
            {
                {"resource_class", resource_class },
                { "resource_type", resource_type },
                { "resource_kind", resource_kind },
            };

            // Capacity is added only when it is non-empty, so an empty string and null both leave
            // the key out.
            if (!String.IsNullOrEmpty(capacity))
            {
                par.Add("capacity", capacity);
            }
            // For a null array, location?.Length is null, so the comparison is false and the key
            // is skipped. Here the values are joined with commas, so ["10","20"] is sent as
            // "10,20", not the pipe form used by the resource search.
            if (location?.Length > 0)
            {
                par.Add("location", String.Join(",", location));
            }
            var result = await RestAPI.RestCallAsync(CallingPage, "getservicesfilter", par);
            if (result.Status == HttpStatusCode.OK)
            {
                ServicesRoom = RestAPI.DeserializeResponse<List<ServicesItem>>(result, false);
            }
            return ServicesRoom;
        }


        /// <summary>
        /// Check License
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="ProductName"></param>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        public static async Task<GeneralResponse> CheckProductLicenseAsync(Page CallingPage, string ProductName, bool forceRefresh = false)
        {
            GeneralResponse result = new GeneralResponse();
            Dictionary<string, string> par = new Dictionary<string, string>()
            {
                {"productname", ProductName},
            };
            // The endpoint name is mixed case, unlike the lower-case names used elsewhere.
            var resultRESTAPI = await RestAPI.RestCallAsync(CallingPage, "CheckProductLicense", par);
            if (resultRESTAPI.Status == HttpStatusCode.OK)
            {
                result = RestAPI.DeserializeGeneral(resultRESTAPI);
            }
            return result;
        }

        /// <summary>
        /// SaveBooking V2
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="nb"></param>
        /// <param name="ItemServices"></param>
        /// <param name="ItemAttendies"></param>
        /// <param name="Task"></param>
        /// <returns></returns>
        public static async Task<EditBookingResponse> SaveBooking(Page CallingPage,  BookingItem nb,
            List<ServicesItem> ItemServices = null, List<AttendiesItem> ItemAttendies = null, string Task = null)
        {
            // Writes the current user into the caller's BookingItem, so the object passed in is
            // changed and not just the data sent.
            nb.OWNERID = App.Current.UserProfile.USER;
            // Null service or attendee lists are replaced with empty lists, so the serialized
            // booking carries empty arrays instead of nulls.
            BookingResourceItem nbMeeting = new BookingResourceItem
            {
                RESOURCEID = nb.RESOURCEID,
                services = ItemServices ?? new List<ServicesItem>(),
                partecipants = ItemAttendies ?? new List<AttendiesItem>()
            };
            // Replaces any resources already on the booking with exactly one entry for
            // nb.RESOURCEID.
            nb.resources = new List<BookingResourceItem> { nbMeeting };

            if (!nb.IsNew && !nb.IsEditRecurr) nb.Recurrence = null; //svuoto se non sono in creazione e non è un recurr

            // The single serialized booking is wrapped in brackets to form a one-element JSON
            // array.
            string meetingData = "[" + Newtonsoft.Json.JsonConvert.SerializeObject(nb) + "]";

            // Task defaults to "I" for a new booking and "U" otherwise. For example, editing an
            // existing non-recurring booking with Task null sends "U", its UNIQUEID, a null
            // masteruniqueid and no recurrence.
            Dictionary<string, string> par = new Dictionary<string, string>()
            {
                {"meetingdata", meetingData },
                {"task", Task ?? (nb.IsNew ? "I" : "U") },
                { "uniqueid" , nb.IsNew ? null : nb.UNIQUEID},
                { "masteruniqueid" , nb.IsEditRecurr ? nb.MASTER_UNIQUEID : null },
            };
            var result = await RestAPI.RestCallAsync(CallingPage, "calendarbooking2", par);
            // The response is deserialized without checking the status.
            return RestAPI.DeserializeResult<EditBookingResponse>(result, false);
        }



        /// <summary>
        /// Edit Booking
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="Uniqueid"></param>
        /// <param name="Task"></param>
        /// <returns></returns>
        public static async Task<EditBookingResponse> EditBooking(Page CallingPage, string Uniqueid, string Task)
        {
            // Passes a null master id, so the request carries no masteruniqueid key.
            return await EditBooking(CallingPage, Uniqueid, null, Task);
        }
        /// <summary>
        /// Edit Booking
        /// </summary>
        /// <param name="CallingPage"></param>
        /// <param name="Uniqueid"></param>
        /// <param name="Task"></param>
        /// <param name="MasterUniqueId"> Unique Id della ricorrente, se è un occorrenza di una ricorrente</param>
        /// <returns></returns>
        public static async Task<EditBookingResponse> EditBooking(Page CallingPage, string Uniqueid, string MasterUniqueId, string Task)
        {
            Dictionary<string, string> par = new Dictionary<string, string>();
            par.Add("uniqueid", Uniqueid);
            par.Add("task", Task);
            // masteruniqueid is added only for an occurrence of a recurring booking; a null value
            // leaves the key out entirely.
            if (MasterUniqueId != null) par.Add("masteruniqueid", MasterUniqueId);
            var result = await RestAPI.RestCallAsync(CallingPage, "editbooking", par);
            return RestAPI.DeserializeResult<EditBookingResponse>(result, false);
        }

        public static async Task<GeneralResponse> Register(Page CallingPage, string name, string mail, string company)
        {
            Dictionary<string, string> par = new Dictionary<string, string>
            {
                {"from", "dorleria"},
                {"name", name},
                {"mail", mail},
                {"company", company},
            };
            // Uses the explicit-server overload with an extra "INIT" argument, in addition to the
            // server and "mobile/" path.
            RestAPIResult result = await RestAPI.RestCallAsync(CallingPage, App.Current.WebServer, "mobile/", "register", "INIT", par);
            if (result.Status != HttpStatusCode.OK)
            {
                // Any non-OK status becomes a GeneralResponse whose error is "Failed", so callers
                // can check error without testing for null.
                return new GeneralResponse { error = "Failed" };
            }
            else
                return RestAPI.DeserializeGeneral(result);
        }
    }
}
