using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorvaLinCommon.Bluetooth;
using DorvaLinCommon.Models;
using Microsoft.Extensions.DependencyInjection;
using Shiny;
using Shiny.BluetoothLE.Central;
using Xunit;

namespace BriroVan.Tests
{
    public class BeaconScanTests
    {
        class RadioStartup : ShinyStartup
        {
            public override void ConfigureServices(IServiceCollection services) => services.UseBleCentral();
        }

        static bool Until(Func<bool> condition, int seconds = 6)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void ScanFindsMatchingDevicesAndForgetsThemOutOfRange()
        {
            if (ShinyBLE.Central == null) ShinyHost.Init(new RadioStartup());
            BleRadio.Put("BE_ROOM1", -50);
            BleRadio.Put("XX_OTHER", -40);
            BleRadio.Put("BE_FAR", -95);
            var list = new ObservableList<Peripheral>();
            var seen = new List<string>();
            try
            {
                Assert.True(BlueTooth.StartScan("test", "^BE_", 80, 1, list, (p, added) => { lock (seen) seen.Add((added ? "+" : "-") + p.Name); }));
                Assert.True(Until(() => list.Any(p => p.Name == "BE_ROOM1")));
                Thread.Sleep(1500);
                Assert.Equal(new[] { "BE_ROOM1" }, list.Select(p => p.Name).ToArray());
                Assert.Contains("+BE_ROOM1", seen);

                BleRadio.Take("BE_ROOM1");
                Assert.True(Until(() => list.Count == 0));
                Assert.Contains("-BE_ROOM1", seen);
            }
            finally
            {
                BlueTooth.StopScan();
                BleRadio.Take("XX_OTHER");
                BleRadio.Take("BE_FAR");
            }

            try
            {
                Assert.True(BlueTooth.StartGlobalScan("^BE_", 100, 20, "A,B"));
                var local = new ObservableList<Peripheral>();
                Assert.True(BlueTooth.StartScan(".", local));
                Assert.Equal(new[] { "A", "B" }, local.Select(p => p.Name).ToArray());
            }
            finally
            {
                BlueTooth.StopGlobalScan();
            }
        }
    }
}
