using System;
using System.Runtime.Serialization;
using Xamarin.Forms;
using BriroVan.ViewModels;

namespace BriroVan.Models
{
    /// <summary>
    /// A booking as shown in the occupancy agenda, with colours decided per entry.
    /// </summary>
    public class Meeting : BookingItem
    {
        public string TYPE { get; set; }
        public string USER_EMAIL { get; set; }
        public int FLG_EXCHANGE { get; set; }        
        public string ALLDAY { get; set; }

        [IgnoreDataMember]
        public bool AllDay { get { return ALLDAY == "1"; } }

        [IgnoreDataMember]
        public Color COLOR
        {
            // Gestione dei colori della griglia "Occupazioni"
            get
            {
                // escludo tutte le prenotazioni passate
                if (dtENDDATE < DateTime.Now)
                    return Color.FromHex("c9cac8");
               
                // For pools the slot stays green until PARTICIPANTS equals CAPACITY exactly; a
                // count above capacity is still shown green.
                if (IsPool) {

                    // se sono una fascia da prenotare - la mostro sempre verde
                    if (this.PARTICIPANTS != CAPACITY)
                        return Color.FromHex("7ab800");

                    // altrimenti (una fascia piena me o di altri) e' grigio
                    else
                        return Color.FromHex("c9cac8");
                } 

                // altrimenti e' una prenotazione di una sala
                else {
                
                    // se non sono io, la mostro grigia
                    if (CurrentUser != USERID)
                        return Color.FromHex("c9cac8");

                    // altrimenti una prenotazione e' azzurra
                    else
                        return Color.LightBlue;
                }
            }
                
        }

        /// <summary>
        /// Text colour follows the same branches as COLOR, so the two must be changed together.
        /// </summary>
        [IgnoreDataMember]
        public Color TEXTCOLOR
        {
            // Gestione dei colori della griglia "Occupazioni"
            get
            {
                // escludo tutte le prenotazioni passate
                if (dtENDDATE < DateTime.Now)
                    return Color.FromHex("202020");

                if (IsPool)
                {
                    // se sono una fascia da prenotare - la mostro sempre verde
                    if (this.PARTICIPANTS != CAPACITY)
                        return Color.White;

                    // altirementi (una fascia piena me o di altri) e' grigio
                    else
                        return Color.FromHex("202020");
                } 

                // altrimenti e' una prenotazione di una sala
                else {

                    // se non sono io, la mostro grigia
                    if (CurrentUser != USERID)
                        return Color.FromHex("202020");

                    // altrimenti una prenotazione e' azzurra
                    else
                        return Color.FromHex("0083a9");
                }
            }

        }

        [IgnoreDataMember]
        public Color TEXTCOLOR_SEL { get { return Color.White; } }

        [IgnoreDataMember]
        public bool Enabled { get { return dtENDDATE > DateTime.Now && (ROOMTYPE != "L" || PARTICIPANTS < CAPACITY); } }

        [IgnoreDataMember]
        public int CAPACITY { get; set; }

        [IgnoreDataMember]
        public ResourceAgendaViewModel viewModel { get; set; }        
    }
}
