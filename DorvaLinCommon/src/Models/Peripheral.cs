/*
 * A scanned peripheral as the scanner stores it. Name and Rssi raise PropertyChanged through
 * SetProperty, so refreshes during a scan reach bound views. Uuid comes from the advertisement.
 * LastDiscover is the time the entry was last seen, which decides when it is pruned. Scan lists
 * match entries by Name, not by Uuid.
 */
using System;
using Shiny.BluetoothLE.Central;
using Shiny.BluetoothLE;

namespace DorvaLinCommon.Models
{
    public class Peripheral : BaseModel, IPeripheral
    {
        string name;
        int rssi = 0;

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public int Rssi
        {
            get { return rssi; }
            set { SetProperty(ref rssi, value); }
        }

        public Guid Uuid { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        /// <summary>
        /// Set to the local time of each sighting and compared against the filter's MaxBlindTime in
        /// seconds.
        /// </summary>
        public DateTime LastDiscover { get; set; }

        public ConnectionState Status => throw new NotImplementedException();

        public int MtuSize => throw new NotImplementedException();

        public void CancelConnection()
        {
            throw new NotImplementedException();
        }

        public void Connect(ConnectionConfig config = null)
        {
            throw new NotImplementedException();
        }

        public IObservable<IGattService> DiscoverServices()
        {
            throw new NotImplementedException();
        }

        public IObservable<IGattService> GetKnownService(Guid serviceUuid)
        {
            throw new NotImplementedException();
        }

        public IObservable<int> ReadRssi()
        {
            throw new NotImplementedException();
        }

        public IObservable<BleException> WhenConnectionFailed()
        {
            throw new NotImplementedException();
        }

        public IObservable<string> WhenNameUpdated()
        {
            throw new NotImplementedException();
        }

        public IObservable<ConnectionState> WhenStatusChanged()
        {
            throw new NotImplementedException();
        }
    }
}
