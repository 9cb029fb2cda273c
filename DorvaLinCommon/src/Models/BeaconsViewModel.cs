/*
 * Holds a bindable peripheral list for beacon views.
 */
using Shiny;
using Shiny.BluetoothLE.Central;

namespace DorvaLinCommon.Models
{
    public class BeaconsViewModel
    {
        public ObservableList<Peripheral> Peripherals { get; } = new ObservableList<Peripheral>();

        public BeaconsViewModel()
        {
        }
    }
}
