/*
 * Builds the booking detail page in code: a fixed header card for the booked resource, a scrolling
 * grid of booking details with link rows, and a column of action buttons under it. Every displayed
 * value and most visibility flags are bound by path to the page's binding context, mostly under
 * "Item", so one context object drives what shows. Small static factories build the repeated
 * labels, cells, separators, link rows and buttons, and attach the tap or click handlers passed to
 * them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BriroVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.Extensions.DependencyInjection;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingDetail : ContentPage
    {
        #region Events and Handlers

        public EventHandler UpdateList;

        #endregion

        #region Controlli

        /// <summary>
        /// Set to the page itself in InitializeComponent.
        /// </summary>
        private BookingDetail DetailBooking;
        private Grid MeetingGridCard;
        private Grid MeetingGridCard2;
        /// <summary>
        /// Kept as a field; it is the sixth row of the detail grid, the one holding the notes.
        /// </summary>
        private RowDefinition rowUser;
        private Label lblRecursive;
        private Button btnModifica;
        private Button btnCheckIn;
        private Button btnBreak;

        #endregion

        #region Costruttori

        public BookingDetail ()
		{
			InitializeComponent ();

            this.Title = "Dettaglio Prenotazione";

		}

        #endregion

        #region Layout

        /// <summary>
        /// Detail grid rows are start, end, recurrence (height bound to RecurrenceRowHeight), a
        /// star row, organizer and notes. Row 3 holds both the pool stack and the subject cell, and
        /// the IsPool and IsNotPool bindings let only one of them show. Content is assigned last,
        /// so the header stays fixed above the scroll view and the buttons sit below it.
        /// </summary>
        private void InitializeComponent()
        {
            DetailBooking = this;

            this.SetBinding(Page.TitleProperty, "Title");
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, true);

            string arialBd = (OnPlatform<string>)Application.Current.Resources["ArialBdFont"];
            double testoMedio = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            Color coloreRisorsa = Color.FromHex("#003F72");
            Color coloreTesto = Color.FromHex("#4D4F53");
            Color coloreSfondo = Color.FromHex("#EFEFEF");

            // Scheda della risorsa prenotata
            var coloreStato = new BoxView { WidthRequest = 6 };
            coloreStato.SetBinding(BoxView.ColorProperty, "Item.COLOR_MEETING_STATUS");

            var lblStato = new Label
            {
                TextColor = Color.White,
                FontFamily = arialBd,
                FontSize = PerPiattaforma(10, 14, 12)
            };
            lblStato.SetBinding(Label.TextProperty, "Item.ConfirmStatusText");

            var frameStato = new Frame
            {
                CornerRadius = 10,
                Padding = new Thickness(5, 0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Content = lblStato
            };
            frameStato.SetBinding(VisualElement.BackgroundColorProperty, "Item.ConfirmStatusColor");
            Grid.SetRow(frameStato, 0);

            var lblRisorsa = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = arialBd,
                FontAttributes = FontAttributes.Bold,
                TextColor = coloreRisorsa,
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = PerPiattaforma(14, 18, 14)
            };
            lblRisorsa.SetBinding(Label.TextProperty, "Item.RESOURCENAME");

            var lblPosizione = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Center,
                TextColor = coloreRisorsa,
                FontSize = PerPiattaforma(12, 14, 12)
            };
            lblPosizione.SetBinding(Label.TextProperty, "Item.RESOURCE_LOCATION");

            var lblPartecipanti = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = PerPiattaforma(12, 14, 12)
            };
            lblPartecipanti.SetBinding(Label.TextProperty, "Item.PARTICIPANTS");

            var gridPartecipanti = new Grid();
            gridPartecipanti.Children.Add(new Image { Source = "Ellipse.png", WidthRequest = 26 });
            gridPartecipanti.Children.Add(lblPartecipanti);

            var lblPin = new Label { TextColor = Color.FromHex("#0083A9") };
            lblPin.SetBinding(Label.TextProperty, new Binding("Item.PIN", stringFormat: "Codice PIN: {0}"));
            lblPin.SetBinding(VisualElement.IsVisibleProperty, "Item.PIN_VISIBLE");

            var stackPartecipanti = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    gridPartecipanti,
                    new Label
                    {
                        Text = "persone",
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = Color.FromHex("#A3A4A5")
                    },
                    lblPin
                }
            };

            var tapRisorsa = new TapGestureRecognizer();
            tapRisorsa.Tapped += InfoResource;
            var stackRisorsa = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { lblRisorsa, lblPosizione, stackPartecipanti }
            };
            stackRisorsa.GestureRecognizers.Add(tapRisorsa);
            Grid.SetRow(stackRisorsa, 1);

            MeetingGridCard2 = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5)
            };
            var rigaStato = new RowDefinition();
            rigaStato.SetBinding(RowDefinition.HeightProperty, "Item.ConfirmStatusRowHeight");
            MeetingGridCard2.RowDefinitions.Add(rigaStato);
            Grid.SetColumn(MeetingGridCard2, 0);
            MeetingGridCard2.Children.Add(frameStato);
            MeetingGridCard2.Children.Add(stackRisorsa);

            var divisore = new BoxView { BackgroundColor = coloreSfondo, WidthRequest = 2 };
            Grid.SetColumn(divisore, 1);

            var btnIcona = new ImageButton
            {
                Margin = new Thickness(20),
                BackgroundColor = Color.Transparent
            };
            btnIcona.SetBinding(ImageButton.SourceProperty, "Item.RESOURCE_ICON");
            Grid.SetColumn(btnIcona, 2);
            btnIcona.Clicked += ShowParticipantList;

            MeetingGridCard = new Grid
            {
                ColumnSpacing = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0
            };
            MeetingGridCard.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            MeetingGridCard.ColumnDefinitions.Add(new ColumnDefinition { Width = 2 });
            MeetingGridCard.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
            MeetingGridCard.Children.Add(MeetingGridCard2);
            MeetingGridCard.Children.Add(divisore);
            MeetingGridCard.Children.Add(btnIcona);

            var frameScheda = new Frame
            {
                IsClippedToBounds = true,
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                BorderColor = Color.LightGray,
                Margin = new Thickness(PerPiattaforma(1, 3, 3)),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 100,
                    Children = { coloreStato, MeetingGridCard }
                }
            };

            var intestazione = new StackLayout
            {
                Padding = new Thickness(10, 3, 10, 3),
                BackgroundColor = coloreSfondo,
                Spacing = 0,
                Children = { frameScheda }
            };

            // Dettaglio della prenotazione
            var gridDettaglio = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                RowSpacing = 0
            };
            gridDettaglio.RowDefinitions.Add(new RowDefinition { Height = 40 });
            gridDettaglio.RowDefinitions.Add(new RowDefinition { Height = 40 });
            var rigaRicorrenza = new RowDefinition();
            rigaRicorrenza.SetBinding(RowDefinition.HeightProperty, "RecurrenceRowHeight");
            gridDettaglio.RowDefinitions.Add(rigaRicorrenza);
            gridDettaglio.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridDettaglio.RowDefinitions.Add(new RowDefinition { Height = 40 });
            rowUser = new RowDefinition { Height = 40 };
            gridDettaglio.RowDefinitions.Add(rowUser);
            gridDettaglio.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            gridDettaglio.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var lineaInizio = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                StyleClass = new List<string> { "Line" }
            };
            var cellaInizio = CreaCella(0, CreaValore("Item.dtSTARTDATE", "{0:dd/MM/yyyy - HH:mm}"), lineaInizio);

            var lineaFine = CreaSeparatore(LayoutOptions.End);
            lineaFine.SetBinding(VisualElement.IsVisibleProperty, "Item.IsNotPool");
            var cellaFine = CreaCella(1, CreaValore("Item.dtENDDATE", "{0:dd/MM/yyyy - HH:mm}"), lineaFine);

            lblRecursive = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            lblRecursive.SetBinding(Label.TextProperty, "Recurrence.Text");
            var cellaRicorrenza = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children = { lblRecursive }
            };
            Grid.SetRow(cellaRicorrenza, 2);
            Grid.SetColumn(cellaRicorrenza, 1);

            var lineaRicorrenza = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                StyleClass = new List<string> { "Line" }
            };
            Grid.SetRow(lineaRicorrenza, 2);
            Grid.SetColumn(lineaRicorrenza, 1);

            var rigaColleghi = CreaRigaLink("Colleghi presenti in quest'area", ShowParticipantList);
            rigaColleghi.SetBinding(VisualElement.IsVisibleProperty, "Item.OTHERPEOPLE_VISIBLE");
            var lineaColleghi = CreaSeparatore(LayoutOptions.Start);
            lineaColleghi.SetBinding(VisualElement.IsVisibleProperty, "Item.OTHERPEOPLE_VISIBLE");
            var stackPool = new StackLayout
            {
                Children = { CreaSeparatore(LayoutOptions.Start), rigaColleghi, lineaColleghi }
            };
            stackPool.SetBinding(VisualElement.IsVisibleProperty, "Item.IsPool");
            Grid.SetRow(stackPool, 3);
            Grid.SetColumnSpan(stackPool, 2);

            var lblOggetto = CreaTitoloRiga("Oggetto", 3);
            lblOggetto.SetBinding(VisualElement.IsVisibleProperty, "Item.IsNotPool");
            var lblSoggetto = new Label
            {
                TextColor = coloreTesto,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = testoMedio,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            lblSoggetto.SetBinding(Label.TextProperty, "Item.SUBJECT");
            var cellaOggetto = CreaCella(3, lblSoggetto, CreaSeparatore(LayoutOptions.End));
            cellaOggetto.SetBinding(VisualElement.IsVisibleProperty, "Item.IsNotPool");

            var lblOrganizzatore = CreaTitoloRiga("Organiz.", 4);
            lblOrganizzatore.SetBinding(VisualElement.IsVisibleProperty, "Item.IsNotPool");
            var cellaOrganizzatore = CreaCella(4, CreaValore("Item.USER_DESC", null), CreaSeparatore(LayoutOptions.End));
            cellaOrganizzatore.SetBinding(VisualElement.IsVisibleProperty, "Item.IsNotPool");

            var lblNote = CreaTitoloRiga("Note", 5);
            lblNote.SetBinding(VisualElement.IsVisibleProperty, "Item.IsNotPool");
            var lblDescrizione = new Label
            {
                TextColor = coloreTesto,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = testoMedio
            };
            lblDescrizione.SetBinding(Label.TextProperty, "Item.DESCRIPTION");
            var cellaNote = CreaCella(5, new ScrollView { HeightRequest = 80, Content = lblDescrizione });
            cellaNote.SetBinding(VisualElement.IsVisibleProperty, "Item.IsNotPool");

            gridDettaglio.Children.Add(CreaTitoloRiga("Inizio", 0));
            gridDettaglio.Children.Add(cellaInizio);
            gridDettaglio.Children.Add(CreaTitoloRiga("Fine", 1));
            gridDettaglio.Children.Add(cellaFine);
            gridDettaglio.Children.Add(cellaRicorrenza);
            gridDettaglio.Children.Add(lineaRicorrenza);
            gridDettaglio.Children.Add(stackPool);
            gridDettaglio.Children.Add(lblOggetto);
            gridDettaglio.Children.Add(cellaOggetto);
            gridDettaglio.Children.Add(lblOrganizzatore);
            gridDettaglio.Children.Add(cellaOrganizzatore);
            gridDettaglio.Children.Add(lblNote);
            gridDettaglio.Children.Add(cellaNote);

            // Partecipanti e servizi aggiuntivi
            var lineaPartecipanti = CreaSeparatore(LayoutOptions.Start);
            lineaPartecipanti.Margin = new Thickness(0);
            var rigaServizi = CreaRigaLink("Servizi aggiuntivi", ManageListServices);
            rigaServizi.SetBinding(VisualElement.IsVisibleProperty, "Item.FLGATTENDEES_VISIBLE");
            var stackPartecipantiServizi = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    lineaPartecipanti,
                    CreaRigaLink("Partecipanti", ManageListAttendees),
                    CreaSeparatore(LayoutOptions.Start),
                    rigaServizi,
                    CreaSeparatore(LayoutOptions.Start)
                }
            };
            stackPartecipantiServizi.SetBinding(VisualElement.IsVisibleProperty, "Item.FLGATTENDEES_VISIBLE");

            // Domotica e conferenza, durante la prenotazione
            var rigaDomotica = CreaRigaLink("Comandi sala", ManageDomotica);
            rigaDomotica.SetBinding(VisualElement.IsVisibleProperty, "Item.DOMOTICA_VISIBLE");
            var rigaConferenza = CreaRigaLink("Chiamata in conferenza", ManageConference);
            rigaConferenza.SetBinding(VisualElement.IsVisibleProperty, "Item.CONFERENCE_VISIBLE");

            var scroll = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            Padding = new Thickness(10, 5, 10, 5),
                            Children = { gridDettaglio, stackPartecipantiServizi, rigaDomotica, rigaConferenza }
                        }
                    }
                }
            };

            // Azioni
            btnModifica = CreaPulsante("Modifica Prenotazione", "Item.EDIT_VISIBLE", "btnblueon", EditBooking);
            var btnPosticipa = CreaPulsante("Posticipa fine prenotazione", "Item.EXTEND_VISIBLE", "btnblueon", Extend);
            btnCheckIn = CreaPulsante("CHECK-IN", "Item.CHECKIN_VISIBLE", "btnon", CheckIn);
            btnBreak = CreaPulsante("CHECK-OUT", "Item.BREAK_VISIBLE", "btnon", Break);

            var btnElimina = new Button
            {
                Text = "Elimina Prenotazione",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                StyleClass = new List<string> { "redlabel" },
                Margin = new Thickness(0)
            };
            btnElimina.SetBinding(VisualElement.IsVisibleProperty, "Item.DELETE_VISIBLE");
            btnElimina.Clicked += Delete;

            var pulsanti = new StackLayout
            {
                Spacing = 5,
                Margin = new Thickness(0),
                Padding = new Thickness(10, 5, 10, 5),
                Children = { btnModifica, btnPosticipa, btnCheckIn, btnBreak, btnElimina }
            };

            Content = new StackLayout
            {
                Padding = new Thickness(0),
                Children = { intestazione, scroll, pulsanti }
            };
        }

        /// <summary>
        /// Picks a value by runtime platform; for example PerPiattaforma(10, 14, 12) gives 14 on
        /// Android and 12 on any platform other than iOS or Android.
        /// </summary>
        private static double PerPiattaforma(double ios, double android, double altro)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return ios;
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                return android;
            }
            return altro;
        }

        /// <summary>
        /// The verticale option places the 1-high line at the top (Start) or bottom (End) of its
        /// cell.
        /// </summary>
        private static BoxView CreaSeparatore(LayoutOptions verticale)
        {
            return new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = verticale,
                Color = Color.FromHex("#C9CAC8"),
                HeightRequest = 1
            };
        }

        /// <summary>
        /// Places the caption in column 0 of the given row, beside the value cell in column 1.
        /// </summary>
        private static Label CreaTitoloRiga(string testo, int riga)
        {
            var label = new Label
            {
                Text = testo,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.FromHex("#4D4F53")
            };
            Grid.SetRow(label, riga);
            Grid.SetColumn(label, 0);
            return label;
        }

        /// <summary>
        /// A null formato shows the bound value unformatted; "{0:dd/MM/yyyy - HH:mm}" turns a date
        /// into day/month/year - hour:minute.
        /// </summary>
        private static Label CreaValore(string percorso, string formato)
        {
            var label = new Label
            {
                TextColor = Color.FromHex("#4D4F53"),
                HeightRequest = 30,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            label.SetBinding(Label.TextProperty, new Binding(percorso, stringFormat: formato));
            return label;
        }

        /// <summary>
        /// Stacks the views in the given order in column 1 of the given row.
        /// </summary>
        private static StackLayout CreaCella(int riga, params View[] figli)
        {
            var cella = new StackLayout { HorizontalOptions = LayoutOptions.Fill };
            foreach (var figlio in figli)
            {
                cella.Children.Add(figlio);
            }
            Grid.SetRow(cella, riga);
            Grid.SetColumn(cella, 1);
            return cella;
        }

        /// <summary>
        /// The gesture is on the whole row, so tapping the label or the arrow both run azione.
        /// </summary>
        private static StackLayout CreaRigaLink(string testo, EventHandler azione)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += azione;

            var riga = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Label
                    {
                        Text = testo,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Start
                    },
                    new Image
                    {
                        Source = "arrowlink.png",
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        Margin = new Thickness(0, 0, 10, 0)
                    }
                }
            };
            riga.GestureRecognizers.Add(tap);
            return riga;
        }

        /// <summary>
        /// Visibility follows the given binding path, so each button shows only while that flag in
        /// the context is true.
        /// </summary>
        private static Button CreaPulsante(string testo, string visibile, string stile, EventHandler azione)
        {
            var pulsante = new Button
            {
                Text = testo,
                StyleClass = new List<string> { stile },
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 50
            };
            pulsante.SetBinding(VisualElement.IsVisibleProperty, visibile);
            pulsante.Clicked += azione;
            return pulsante;
        }

        #endregion
    }
}
