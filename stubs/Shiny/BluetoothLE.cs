// Stand-in for Shiny 1.x BluetoothLE (Shiny.BluetoothLE): the central manager is the phone's
// Bluetooth radio. What is in range is set from outside with BleRadio.Put/Take (the device
// console does it); while a scan is subscribed, every device in range is reported about once a
// second with its name, Uuid and RSSI.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using Shiny.BluetoothLE.Central;

namespace Shiny.BluetoothLE
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    public class ConnectionConfig
    {
    }

    public interface IGattService
    {
        Guid Uuid { get; }
    }

    public class BleException : Exception
    {
        public BleException(string message) : base(message) { }
    }
}

namespace Shiny.BluetoothLE.Central
{
    using Shiny.BluetoothLE;

    public interface IPeripheral
    {
        string Name { get; }
        Guid Uuid { get; }
        ConnectionState Status { get; }
        int MtuSize { get; }
        void CancelConnection();
        void Connect(ConnectionConfig config = null);
        IObservable<IGattService> DiscoverServices();
        IObservable<IGattService> GetKnownService(Guid serviceUuid);
        IObservable<int> ReadRssi();
        IObservable<BleException> WhenConnectionFailed();
        IObservable<string> WhenNameUpdated();
        IObservable<ConnectionState> WhenStatusChanged();
    }

    public interface IScanResult
    {
        IPeripheral Peripheral { get; }
        int Rssi { get; }
    }

    public interface ICentralManager
    {
        AccessState Status { get; }
        IObservable<IScanResult> Scan();
    }

    /// <summary>
    /// The radio's view of the devices around the phone.
    /// </summary>
    public static class BleRadio
    {
        static readonly Dictionary<string, (Guid Uuid, int Rssi)> inRange = new Dictionary<string, (Guid, int)>();

        /// <summary>Puts a named device in range with the given signal (or updates its signal).</summary>
        public static void Put(string name, int rssi, Guid? uuid = null)
        {
            lock (inRange)
                inRange[name] = (uuid ?? (inRange.TryGetValue(name, out var d) ? d.Uuid : Guid.NewGuid()), rssi);
        }

        /// <summary>Takes a named device out of range.</summary>
        public static void Take(string name)
        {
            lock (inRange)
                inRange.Remove(name);
        }

        public static IList<(string Name, int Rssi)> Devices
        {
            get { lock (inRange) return inRange.Select(kv => (kv.Key, kv.Value.Rssi)).ToList(); }
        }

        internal static List<IScanResult> Sweep()
        {
            lock (inRange)
                return inRange.Select(kv => (IScanResult)new ScanResult(new RadioPeripheral(kv.Key, kv.Value.Uuid), kv.Value.Rssi)).ToList();
        }
    }

    class ScanResult : IScanResult
    {
        public ScanResult(IPeripheral peripheral, int rssi) { Peripheral = peripheral; Rssi = rssi; }
        public IPeripheral Peripheral { get; }
        public int Rssi { get; }
    }

    /// <summary>
    /// A device heard by the radio; the stand-in radio only scans, it does not connect.
    /// </summary>
    class RadioPeripheral : IPeripheral
    {
        public RadioPeripheral(string name, Guid uuid) { Name = name; Uuid = uuid; }
        public string Name { get; }
        public Guid Uuid { get; }
        public ConnectionState Status => ConnectionState.Disconnected;
        public int MtuSize => 20;
        public void CancelConnection() { }
        public void Connect(ConnectionConfig config = null) => throw new BleException("The radio of this device only scans");
        public IObservable<IGattService> DiscoverServices() => Observable.Empty<IGattService>();
        public IObservable<IGattService> GetKnownService(Guid serviceUuid) => Observable.Empty<IGattService>();
        public IObservable<int> ReadRssi() => Observable.Empty<int>();
        public IObservable<BleException> WhenConnectionFailed() => Observable.Never<BleException>();
        public IObservable<string> WhenNameUpdated() => Observable.Never<string>();
        public IObservable<ConnectionState> WhenStatusChanged() => Observable.Return(ConnectionState.Disconnected);
    }

    public class CentralManager : ICentralManager
    {
        public static TimeSpan Period { get; set; } = TimeSpan.FromSeconds(1);

        public AccessState Status => AccessState.Available;

        public IObservable<IScanResult> Scan() =>
            Observable.Interval(Period).SelectMany(_ => BleRadio.Sweep());
    }
}

namespace Shiny
{
    using Shiny.BluetoothLE.Central;

    public static class ShinyBLE
    {
        /// <summary>The registered central, or null when the startup registered none.</summary>
        public static ICentralManager Central => ShinyHost.Resolve<ICentralManager>();
    }

    public static class BleServiceCollectionExtensions
    {
        public static void UseBleCentral(this IServiceCollection services)
            => services.AddSingleton<ICentralManager, CentralManager>();
    }
}
