/*
 * Drives the phone app through finding and booking resources by tapping elements located in a text
 * rendering of the screen, then checks both that text and the bookings held in the server's store.
 * The helpers build on one another: At turns screen text into an element index, and TapAt, Search,
 * When and StepTwo chain into the usual path from signing in to the second booking step, which
 * Save confirms. Tests that need extra data (Seed, resource edits, favourites) change the store
 * before the app starts, so the first search already sees it. A second class checks the recurrence
 * view model and pool slot rules directly, with no screen.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BookingServer;
using BriroVan.Models;
using BriroVan.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>Finding and booking a resource (J19, J21–J33) on the phone, against the server stand-in.</summary>
    public class BookingTests : PhoneTest
    {
        /// <summary>
        /// Every search uses tomorrow, which keeps the chosen hours in the future and inside the
        /// thirty-day booking limit that J21 runs into.
        /// </summary>
        static DateTime Tomorrow => DateTime.Today.AddDays(1);

        /// <summary>The element on the line holding text, or the nearest one above it; with after, the first
        /// element from that line on whose line holds after.</summary>
        protected int At(string text, string after = null)
        {
            // Each line of the screen text holds at most one element, and only tappable ones carry
            // an index in square brackets.
            var lines = Screen.Split('\n');
            int i = Array.FindIndex(lines, l => l.Contains(text));
            Assert.True(i >= 0, $"no \"{text}\" on the screen:\n{Screen}");
            // Without after, the lines up to the match are reversed so the nearest index at or
            // above it wins; with after, only lines from the match downward that hold after are
            // kept. With lines "[4] Frame tap area", "Label \"Sala\"", "[5] Image \"add.png\"",
            // At("Sala") gives 4 and At("Sala", "add.png") gives 5.
            var from = after == null ? lines.Take(i + 1).Reverse() : lines.Skip(i).Where(l => l.Contains(after));
            // First throws when no kept line carries a bracketed index, so a wrong after text
            // fails the test here.
            return int.Parse(from.Select(l => Regex.Match(l, @"\[(\d+)\]")).First(m => m.Success).Groups[1].Value);
        }

        /// <summary>
        /// Taps the element that At finds and hands back the string that Do returns.
        /// </summary>
        protected string TapAt(string text, string after = null) => Do($"tap {At(text, after)}");

        /// <summary>Signed in, the "Prenotazioni" tile of the kind.</summary>
        protected string Search(string kind)
        {
            // Starts the app signed in, opens the bookings page and taps the tile labelled with
            // the resource kind, e.g. "ROOM" or "DESK".
            StartSignedIn();
            Tap("Prenotazioni");
            return TapAt($"Label \"{kind}\"");
        }

        /// <summary>Tomorrow, from..to, on the search form.</summary>
        protected void When(string from, string to)
        {
            // Dates are entered as dd/MM/yyyy, the form J21 also uses when it goes forty days
            // ahead.
            Do($"pick {N("DatePicker")} {Tomorrow:dd/MM/yyyy}");
            Do($"pick {N("TimePicker")} {from}");
            // The end picker is found through its "Ora fine" label, taking the first TimePicker
            // line at or below it.
            Do($"pick {At("Ora fine", "TimePicker")} {to}");
        }

        /// <summary>
        /// Searches rooms for tomorrow 10:00–11:00 and taps the add icon on the named room's row;
        /// J27 later finds exactly these hours on the stored booking.
        /// </summary>
        protected string StepTwo(string room)
        {
            Search("ROOM");
            When("10:00", "11:00");
            return TapAt(room, "add.png");
        }

        /// <summary>
        /// The subject is optional because desk bookings are saved without one (J30 calls Save()).
        /// </summary>
        protected string Save(string subject = null)
        {
            if (subject != null) Type("Inserisci l'oggetto", subject);
            Tap("PRENOTA");
            // A save succeeds only if the confirmation text appears; the dialog is then dismissed
            // with OK.
            Assert.Contains("Prenotazione confermata.", Screen);
            return Do("answer OK");
        }

        /// <summary>
        /// Chooses the first floor in the location popup and confirms it, which the desk searches
        /// need before the pool is listed.
        /// </summary>
        protected void PoolLocation()
        {
            TapAt("Posizione");
            TapAt("Label \"1° piano\"");
            Tap("Button \"OK\"");
        }

        /// <summary>
        /// Single fails on zero or several matches, so each caller expects exactly one booking for
        /// that resource owned by the signed-in user.
        /// </summary>
        protected Booking Stored(string resource) => Server.Store.Bookings.Single(b => b.RESOURCEID == resource && b.OWNERID == Mario);

        /// <summary>
        /// Adds a one-hour booking directly to the store, holding the store's lock while the list
        /// changes.
        /// </summary>
        protected void Seed(string resource, string owner, DateTime start, string subject = "Budget")
        {
            lock (Server.Store.Lock)
                Server.Store.Bookings.Add(new Booking { UNIQUEID = Server.Store.NewId(), RESOURCEID = resource, OWNERID = owner, COMPANYID = "ACME", SUBJECT = subject, Start = start, End = start.AddHours(1) });
        }

        [Fact]
        public void J19_HomeShowsATilePerTypeAndTheSuggestions()
        {
            StartSignedIn();
            Tap("Prenotazioni");
            // Tiles must appear in this order, each kind label directly after its action label.
            Assert.Matches("Label \"Prenota\"\\s+Label \"ROOM\"[\\s\\S]*Label \"Prenota\"\\s+Label \"DESK\"[\\s\\S]*Label \"Accesso\"\\s+Label \"PARK\"", Screen);
            Assert.Matches("Prenotazioni suggerite[\\s\\S]*Sala Verdi\"\\s+Label \"Milano / 2° piano\"\\s+Label \"8\"\\s+Label \"persone\"[\\s\\S]*Parcheggio Milano", Screen);
        }

        [Fact]
        public void J21_SearchListsFreeRoomsAgainOnEachChangeAndRowsOpenInfoStepTwoOrRefuse()
        {
            Search("ROOM");
            Assert.Contains("Sale riunioni disponibili", Screen);
            When("09:00", "10:00");
            Assert.Contains("Sala Verdi", Screen);
            Assert.DoesNotContain("Sala Puccini", Screen);   // Anna's 9:00–12:00
            // Changing a picker reruns the search with no other tap; with the start moved to 12:00
            // the room that was busy until then is listed.
            Do($"pick {N("TimePicker")} 12:00");
            Assert.Contains("Sala Puccini", Screen);
            TapAt("Sala Puccini");
            Assert.Contains("[InfoResource]", Screen);
            Do("back");
            // Tapping the row itself opens the resource information page, while the add icon on
            // the same row opens step two.
            TapAt("Sala Puccini", "add.png");
            Assert.Contains("[BookingStepTwo]", Screen);
            Do("back");
            // Forty days ahead is past the limit; the refusal message names the date thirty days
            // from today.
            Do($"pick {N("DatePicker")} {DateTime.Today.AddDays(40):dd/MM/yyyy}");
            TapAt("Sala Puccini", "add.png");
            Assert.Contains($"non è prenotabile oltre il {DateTime.Today.AddDays(30):dd/MM/yyyy}", Screen);
        }

        [Fact]
        public void J22_LocationsNarrowTheSearchAndCancelKeepsTheEarlierChoice()
        {
            Search("ROOM");
            When("13:00", "14:00");
            TapAt("Posizione");
            TapAt("Label \"1° piano\"");
            TapAt("Label \"Piano terra\"");
            Tap("Button \"OK\"");
            // Confirmed locations are shown joined by a comma in the tappable location label.
            Assert.Contains("Label \"1° piano,Piano terra\" (tap)", Screen);
            Assert.Contains("Sala Rossini", Screen);
            Assert.Contains("Sala Puccini", Screen);
            Assert.DoesNotContain("Sala Verdi", Screen);
            TapAt("Posizione");
            TapAt("Label \"Piano terra\"");
            // Cancelling the popup discards the unchecked floor, so when it is reopened the floor
            // is still checked.
            Tap("Annulla");
            TapAt("Posizione");
            Assert.Matches("CheckBox \\[x\\]\\s+Label \"Piano terra\"", Screen);
        }

        [Fact]
        public void J23_CapacityAndTheRoomClassNarrowTheSearch()
        {
            Server.Store.Res("R3").RESOURCE_CLASS = "P";   // not a meeting room ("C")
            Search("ROOM");
            When("13:00", "14:00");
            // The "tap area" after the capacity label is what opens the capacity picker.
            TapAt("Label \"Capacità\"", "tap area");
            Do($"pick {N("Picker:")} 5");
            Tap("CONFERMA");
            Assert.Contains("Sala Verdi", Screen);
            Assert.DoesNotContain("Sala Rossini", Screen);   // 4 persone
            Assert.DoesNotContain("Sala Puccini", Screen);
        }

        [Fact]
        public void J24_FeaturesFilterNarrowsTheSearch()
        {
            Search("ROOM");
            When("10:00", "11:00");
            TapAt("filter.png");
            Assert.Matches("CARATTERISTICHE[\\s\\S]*Lavagna[\\s\\S]*SERVIZI[\\s\\S]*Catering", Screen);
            TapAt("Label \"Lavagna\"");
            Tap("Applica");
            Assert.Contains("Sala Verdi", Screen);
            Assert.DoesNotContain("Sala Rossini", Screen);
            Assert.DoesNotContain("Sala Puccini", Screen);
        }

        [Fact]
        public void J25_RecurrenceSetsTheSummaryAndTheBookingIsSavedWithItsOccurrences()
        {
            Search("ROOM");
            When("10:00", "11:00");
            TapAt("Posizione");
            TapAt("Label \"2° piano\"");
            Tap("Button \"OK\"");
            TapAt("Label \"Ricorrenza\"");   // the box opens the popup after a confirmed location too
            Do($"pick {N("Picker:")} Settimanale");
            TapAt("Label \"Lun\"");
            TapAt("Label \"Mer\"");
            // Switching the end mode to a date makes the DatePicker below the end date of the
            // series.
            Do($"pick {N("choices: Dopo")} Il giorno");
            Do($"pick {N("DatePicker")} {Tomorrow.AddDays(13):dd/MM/yyyy}");
            Tap("Button \"OK\"");
            Assert.Contains($"Ricorrenza: Ogni settimana, Lun Mer ; termina il {Tomorrow.AddDays(13):dd/MM/yyyy}", Screen);
            TapAt("Sala Verdi", "add.png");
            Save("Riunione settimanale");
            // Only bookings for R1 owned by the signed-in user are counted, since the other rooms
            // may hold seeded bookings.
            var mine = Server.Store.Bookings.Where(b => b.RESOURCEID == "R1" && b.OWNERID == Mario).ToList();
            Assert.Equal(4, mine.Count);   // two weeks from tomorrow hold two Mondays and two Wednesdays
            Assert.All(mine, b => Assert.Contains(b.Start.DayOfWeek, new[] { DayOfWeek.Monday, DayOfWeek.Wednesday }));
        }

        [Fact]
        public void J26_PoolMapOpensFullScreenAndTurns()
        {
            Search("DESK");
            PoolLocation();
            TapAt("map.png");
            Assert.Contains("== \"Mappa postazione\" [ShowImage]", Screen);
            // The rotation is read from the Image inside the editor named imgview on the page now
            // shown; Redo turns it to 90 degrees and Undo brings it back to 0.
            var editor = ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName<Syncfusion.SfImageEditor.XForms.SfImageEditor>("imgview");
            var image = ((StackLayout)editor.Content).Children.OfType<Image>().Single();
            Assert.NotNull(image.Source);
            Tap("Redo");
            Assert.Equal(90, image.Rotation);
            Tap("Undo");
            Assert.Equal(0, image.Rotation);
        }

        [Fact]
        public void J27_StepTwoNeedsASubjectForRoomsAndSavesTheBookingIntoMyAgenda()
        {
            StepTwo("Sala Verdi");
            Assert.Contains("Label \"mario.rossi@acme.it\"", Screen);
            // Without a subject, PRENOTA for a room shows a prompt instead of saving, and the test
            // goes on with the same form.
            Tap("PRENOTA");
            Assert.Contains("Inserire l'oggetto", Screen);
            Do("answer OK");
            Type("Scrivi una nota", "Portare le slide");
            Save("Kick-off");
            Assert.Contains("[ListMyBooking]", Screen);
            Assert.Contains("Kick-off", Screen);
            var b = Stored("R1");
            // The stored booking keeps tomorrow's 10:00–11:00 and the typed note as its
            // description.
            Assert.Equal((Tomorrow.AddHours(10), Tomorrow.AddHours(11), "Portare le slide"), (b.Start, b.End, b.DESCRIPTION));
        }

        [Fact]
        public void J28_AttendeesFromContactsOrATypedAddressButNotAnInvalidOne()
        {
            StepTwo("Sala Verdi");
            TapAt("Partecipanti");
            Type("Nome Utente", "Giu");
            TapAt("Giulia Verdi", "add.png");
            Type("Nome Utente", "paolo@");
            // A partial address such as "paolo@" gets no add icon directly below its label, so it
            // cannot be added.
            Assert.DoesNotMatch("Label \"paolo@\"\\s+\\[\\d+\\] Image \"add.png\"", Screen);
            Type("Nome Utente", "paolo@fornitore.it");
            TapAt("Label \"paolo@fornitore.it\"", "add.png");
            Assert.Matches("Partecipanti aggiunti[\\s\\S]*Giulia Verdi[\\s\\S]*paolo@fornitore.it", Screen);
            Tap("CONFERMA");
            Save("Colloquio");
            // Attendees are stored in the order they were added, each with its address under
            // EMAIL.
            Assert.Equal(new[] { "giulia.verdi@acme.it", "paolo@fornitore.it" }, Stored("R1").Attendees.Select(a => (string)a["EMAIL"]));
        }

        [Fact]
        public void J29_AddedServicesAreSavedWithTheBooking()
        {
            StepTwo("Sala Verdi");
            TapAt("Servizi aggiuntivi");
            TapAt("Label \"Catering\"", "add.png");
            Assert.Matches("Servizi aggiunti[\\s\\S]*Catering", Screen);
            Tap("CONFERMA");
            Save("Pranzo di lavoro");
            // The added service is stored with the booking under its service id.
            Assert.Equal("CAT", (string)Stored("R1").Services.Single()["SERVICES_ID"]);
        }

        [Fact]
        public void J30_ADeskIsBookedForTheChosenFreeSlot()
        {
            Server.Store.Res("101").IMAGE_KEY = "NONE";   // the desk map is missing
            Search("DESK");
            Assert.Contains("devi selezionare la posizione", Screen);
            PoolLocation();
            Do($"pick {N("DatePicker")} {Tomorrow:dd/MM/yyyy}");
            TapAt("Open space 1° piano", "add.png");
            // The afternoon shows two free desks against three in the morning because of the other
            // user's seeded afternoon booking.
            Assert.Matches("Label \"Mattina\"\\s+Label \"3\"[\\s\\S]*Label \"Pomeriggio\"\\s+Label \"2\"", Screen);   // Anna's afternoon desk
            TapAt("map.png");
            // With the map image set to NONE, opening the map shows an error dialog instead of the
            // image.
            Assert.Contains("Si è verificato un errore", Screen);
            Do("answer OK");
            // The CheckBox at or below the afternoon label selects that slot.
            TapAt("Label \"Pomeriggio\"", "CheckBox");
            var booking = ((BookItemViewModel)((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext).BookingItem;
            // Choosing the afternoon slot sets the booking item's end to 23:59 tomorrow, read from
            // the view model of the page now shown.
            Assert.Equal(Tomorrow.AddHours(23).AddMinutes(59), booking.dtENDDATE);
            Save();
            var b = Stored("101");
            // The saved booking records the slot name and starts at 13:00 tomorrow.
            Assert.Equal(("Pomeriggio", Tomorrow.AddHours(13)), (b.POOL, b.Start));
        }

        [Fact]
        public void J31_PlusOnASuggestionSearchesThatResourceOnlyAndRefusesItWhenBusy()
        {
            // The seeded booking started ten minutes before the store's current time and lasts an
            // hour, so the room is busy now.
            Seed("R1", Anna, Store.Now.AddMinutes(-10));
            StartSignedIn();
            Tap("Prenotazioni");
            TapAt("Sala Verdi", "add.png");
            Assert.Contains("Sala riunioni selezionata", Screen);
            // Only one add icon remains, showing the search is limited to the chosen suggestion.
            Assert.Equal(1, Regex.Matches(Screen, "add.png").Count);
            TapAt("Sala Verdi", "add.png");
            Assert.Contains("Risorsa occupata, impossibile prenotare.", Screen);
        }

        [Fact]
        public void J32_ResourceInformationShowsDetailsImagesAndFeatures()
        {
            StartSignedIn();
            Tap("Prenotazioni");
            TapAt("Sala Verdi");
            Assert.Matches("Nome\"\\s+Label \"Sala Verdi\"\\s+Label \"Tipo\"\\s+Label \"ROOM\"\\s+Label \"Capacità\"\\s+Label \"8 persone\"\\s+Label \"Posizione\"\\s+Label \"Milano / 2° piano\"", Screen);
            Assert.Matches("Caratteristiche e servizi[\\s\\S]*Catering[\\s\\S]*Proiettore", Screen);
            TapAt("StreamImageSource");
            Assert.Contains("== \"Immagine sala\" [ShowImage]", Screen);
        }

        [Fact]
        public void J33_AgendaOpensMyBookingANewSearchOrAFreeDeskSlot()
        {
            // Tomorrow at 10:00 with the default subject, so the agenda row reads "Budget
            // 10:00-11:00".
            Seed("R1", Mario, Tomorrow.AddHours(10));
            // Making the desk pool a favourite puts it among the suggestions, from where the
            // second half of the test opens it.
            Server.Store.UserById(Mario).Favorites.Add("101");
            StartSignedIn();
            Tap("Prenotazioni");
            TapAt("Sala Verdi");
            Tap("Visualizza disponibilità");
            Tap("Button \">\"");
            TapAt("Budget 10:00-11:00");
            Assert.Contains("[BookingDetail]", Screen);
            Do("back");
            // Tapping a free hour in the agenda opens a search for that room with the start set to
            // that hour.
            TapAt("Label \"14\"");
            Assert.Matches("Sala riunioni selezionata[\\s\\S]*Sala Verdi", Screen);
            Assert.Contains("TimePicker 14:00", Screen);
            // Three backs return from the search to the bookings page with its suggestions.
            Do("back"); Do("back"); Do("back");
            TapAt("Open space 1° piano");
            Tap("Visualizza disponibilità");
            Tap("Button \">\"");
            TapAt("Mattina (3 liberi)");
            // Opening a free desk slot from the agenda shows the booking form with that slot
            // already checked.
            Assert.Matches("Label \"Mattina\"\\s+Label \"3\"\\s+Label \"Postazioni disponibili\"\\s+\\[\\d+\\] CheckBox \\[x\\]", Screen);
        }

        [Fact]
        public void SearchRules_MoreThanTenAndAFloorWithItsBuilding()
        {
            StartApp();
            FindBookingResourceItem none = null;
            // The view model assigns a new search item to the variable passed by ref, so none is
            // not null afterwards.
            var vm = new ResourceFilterItemsViewModel(ref none, "ROOM", "A", "C", null);
            vm.SelectedCapacity = "+10";
            // The "+10" choice is stored as a minimum capacity of 11.
            Assert.Equal("11", none.CAPACITY);
            var floor = new LocationTreeItem { NODE_ID = "N11", NODE_DES = "1° piano" };
            var milan = new LocationTreeItem { NODE_ID = "N1", NODE_DES = "Milano", ChildLocations = { floor } };
            vm.AcceptedFindLocations.Add(milan);
            vm.AcceptedFindLocations.Add(floor);
            // With a building and one of its floors both accepted, the text shows only the floor
            // while the search keeps both node ids.
            vm.FindLocationsTxtUpdated();
            Assert.Equal("1° piano", vm.FindLocationsTxt);
            Assert.Equal(new[] { "N1", "N11" }, none.LOCATION_ID);
        }

        [Fact]
        public void LocationTreeBuildsFromItsSourceDropsARemovedOneAndFollowsTheChecks()
        {
            StartApp();
            var floor = new LocationTreeItem { NODE_ID = "N11", NODE_DES = "1° piano" };
            var ground = new LocationTreeItem { NODE_ID = "N12", NODE_DES = "Piano terra" };
            var tree = new TreeView { ItemsSource = new System.Collections.ObjectModel.ObservableCollection<LocationTreeItem> { floor, ground } };
            // Root nodes are built from ItemsSource, and removing an item from the collection
            // drops its node.
            Assert.Equal(new[] { "N11", "N12" }, tree.RootNodes.Select(n => n.ID));
            tree.ItemsSource.Remove(floor);
            Assert.Equal(new[] { "N12" }, tree.RootNodes.Select(n => n.ID));
            tree.RootNodes[0].CHK.IsChecked = true;
            // After CheckedItems is cleared, unchecking the node must not leave an entry behind or
            // throw.
            tree.CheckedItems.Clear();
            tree.RootNodes[0].CHK.IsChecked = false;
            Assert.Empty(tree.CheckedItems);
        }
    }

    /// <summary>
    /// Checks rules that live in view models and models alone, with no app started.
    /// </summary>
    public class NewBookingRuleTests
    {
        [Fact]
        public void RecurrenceTextAndDataForEachRepeatKind()
        {
            var r = new RecurrenceDataViewModel();
            Assert.Equal("Ricorrenza", r.Text);
            Assert.Null(r.RecurrenceData);
            r.IsRecursive = true;
            // Turning recurrence on starts as daily, every one day, ending after one occurrence.
            Assert.Equal("Ricorrenza: Ogni giorno; termina dopo 1 occorrenza ", r.Text);
            r.RepeatEvery = 3;
            Assert.Equal("Ricorrenza: Ogni 3 giorni; termina dopo 1 occorrenza ", r.Text);

            r.Repeat = r.RepeatValues.Single(v => v.Key == "week");
            r.IsWeekMon = r.IsWeekFri = true;
            // EndsValues[1] is the end-by-date choice, stored as "ondate"; EndsValues[0] is the
            // count choice, stored as "after".
            r.Ends = r.EndsValues[1];
            r.EndsOn = new DateTime(2030, 6, 30);
            Assert.Equal("Ricorrenza: Ogni 3 settimane, Lun Ven ; termina il 30/06/2030 ", r.Text);
            var d = r.RecurrenceData;
            Assert.Equal(("week", 3, (byte)17, "ondate", new DateTime(2030, 6, 30)), (d.Repeat, d.RepeatEvery, d.WeekDays, d.Ends, d.EndsOn));

            r.Repeat = r.RepeatValues.Single(v => v.Key == "month");
            r.RepeatEvery = 1;
            r.Ends = r.EndsValues[0];
            r.EndsAfter = 4;
            // MonthValues2 is zero-based, so index 14 is day 15 of the month.
            r.Month2 = r.MonthValues2[14];
            Assert.Equal("Ricorrenza: Ogni mese, Il giorno 15; termina dopo 4 occorrenze ", r.Text);
            // Choosing month key "1" changes the text to a weekday form, and the data then carries
            // "MO" in Month2.
            r.Month = r.MonthValues.Single(v => v.Key == "1");
            Assert.Equal("Ricorrenza: Ogni mese, Il primo lunedì; termina dopo 4 occorrenze ", r.Text);
            Assert.Equal(("month", "1", "MO", "after", 4), (r.RecurrenceData.Repeat, r.RecurrenceData.Month, r.RecurrenceData.Month2, r.RecurrenceData.Ends, r.RecurrenceData.EndsAfter));

            r.Repeat = r.RepeatValues.Single(v => v.Key == "year");
            // With these picks the data holds YearMode "2", YearDay "FR" and YearMonth "3", and
            // the yearly form hides the repeat interval.
            r.YearMode = r.YearValues[2];
            r.YearDay = r.YearValues2[4];
            r.YearMonth = r.YearValues3[2];
            Assert.False(r.ShowEvery);
            Assert.Equal("Ricorrenza: Ogni anno, Il secondo venerdì di Marzo; termina dopo 4 occorrenze ", r.Text);
            Assert.Equal(("2", "FR", "3"), (r.RecurrenceData.YearMode, r.RecurrenceData.YearDay, r.RecurrenceData.YearMonth));

            // Building a view model from a booking item's stored recurrence must give back the
            // same text.
            var again = new RecurrenceDataViewModel(new BookingItem { Recurrence = r.RecurrenceData });
            Assert.Equal(r.Text, again.Text);
        }

        [Fact]
        public void PoolSlotFullOrPastCannotBeChosen()
        {
            var slot = new PoolTimeSlot { HSTART = "13:00", HEND = "23:59", CAPACITY = 3, USED = 3, Date = new DateTime(2030, 5, 6) };
            // A slot with every place used has nothing available, cannot be chosen and shows the
            // full image.
            Assert.Equal((0, false, "parkko.png"), (slot.AVAILABLE, slot.ENABLED, slot.IMGCIRCLE));
            slot.USED = 0;
            // A past slot stays disabled even when all its places are free.
            slot.ISPAST = 1;
            Assert.False(slot.ENABLED);
        }
    }
}
