/*
 * Runs one shared Bluetooth LE scan and sorts the peripherals it sees into named result lists,
 * each with its own filter. StartScan registers a name, filter and list in ActiveScans, and the
 * first call starts the shared Shiny scan. That scan delivers results in one-second batches, adds
 * or refreshes matching peripherals by name, and drops those not seen within each filter's blind
 * time. After StartGlobalScan, the shared scan feeds only GlobalPeripheralList, and later
 * StartScan calls become local scans that copy matching entries from it and follow its changes.
 * StopScan and StopGlobalScan undo this and dispose the shared scan once no scan is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;

using Shiny;
using Shiny.BluetoothLE.Central;

using DorvaLinCommon.Models;
using System.Collections.Specialized;

namespace DorvaLinCommon.Bluetooth
{
    /// <summary>
    /// Decides whether a scanned peripheral belongs to a scan: by name pattern, by UUID or by exact
    /// name, and then by signal strength.
    /// </summary>
    public class ScanFilter
    {
        /// <summary>
        /// Regular expression, matched case-insensitively against the trimmed peripheral name.
        /// </summary>
        public string Name { get; set; }

        public Guid[] Guids { get; set; }

        public string[] ExactNames { get; set; }

        /// <summary>
        /// Compared by absolute value, so -80 and 80 set the same limit.
        /// </summary>
        public int MaxRssi { get; set; }
        /// <summary>
        /// Seconds a listed peripheral may go unseen before the scan loop removes it.
        /// </summary>
        public int MaxBlindTime { get; set; }

        /// <summary>
        /// With NoFilter the pattern "." matches any name that has at least one character after
        /// trimming. MaxRssi starts at int.MaxValue, so no signal strength is rejected by default.
        /// </summary>
        public ScanFilter(bool NoFilter = false)
        {
            if (NoFilter) Name = ".";
            MaxRssi = int.MaxValue;
            MaxBlindTime = 20;
        }

        /// <summary>
        /// The three tests are alternatives, and any one of them is enough. The RSSI limit is
        /// applied only after one of them passes. Example: MaxRssi -80 with rssi -75 gives 75 &lt;
        /// 80 and matches, while rssi -85 gives 85 &lt; 80 and fails. Passing rssi 0 passes the
        /// limit for any nonzero MaxRssi.
        /// </summary>
        public bool Matches(IPeripheral p, int rssi = 0)
        {
                        bool ok = (Name != null && Regex.IsMatch(p.Name.Trim(), Name, RegexOptions.IgnoreCase)) ||
                            (Guids != null && Guids.Contains(p.Uuid)) ||
                            (ExactNames != null && ExactNames.Contains(p.Name.Trim()));
            if (ok)
                ok = Math.Abs(rssi) < Math.Abs(MaxRssi);
            return ok;
        }
    }

    /// <summary>
    /// One registered scan in ActiveScans: its filter and the list that its matches are written to.
    /// </summary>
    public class ScanResults
    {
        public ScanFilter filter;
        public ObservableList<Peripheral> Peripherals;
    }

    public class BlueTooth
    {
        /// <summary>
        /// BtScanLock guards creating and disposing the shared scan; ProcessingLock guards the
        /// isProcessing flag; a lock on ActiveScans guards ActiveScans, LocalScans and the global
        /// list, held through each batch.
        /// </summary>
        static readonly object BtScanLock = new object();
        static readonly object ProcessingLock = new object();
        /// <summary>
        /// Subscription to the shared scan; null means no scan is running, and the next StartScan
        /// creates one.
        /// </summary>
        static IDisposable btscan;
        static readonly Dictionary<string, ScanResults> ActiveScans = new Dictionary<string, ScanResults>();
        /// <summary>
        /// Target list of the global scan and the source that local scans copy from.
        /// </summary>
        static readonly ObservableList<Peripheral> GlobalPeripheralList =  new ObservableList<Peripheral>();
        /// <summary>
        /// Set while a batch is being processed, so a batch arriving meanwhile is skipped instead
        /// of queued.
        /// </summary>
        static bool isProcessing = false;
        /// <summary>
        /// Comma-separated names of emulated peripherals. A null argument leaves the earlier value
        /// in place.
        /// </summary>
        static string Emulate = null;

        public static bool IsGlobal { get; private set; }

        /// <summary>
        /// StopGlobalScan runs first so that this StartScan call takes the real scanning path.
        /// IsGlobal is set only afterwards, for the same reason. The expression serves both as the
        /// scan's key and as its name pattern.
        /// </summary>
        public static bool StartGlobalScan(string GlobalScanExp, int maxrssi, int maxblindtime, string emulate = null)
        {
            StopGlobalScan();
            var r = StartScan(GlobalScanExp, maxrssi, maxblindtime, GlobalPeripheralList,null,  emulate);
            IsGlobal = true;
            return r;
        }

        /// <summary>
        /// Uses NamesToScan both as the key in ActiveScans and as the name pattern.
        /// </summary>
        public static bool StartScan(string NamesToScan, ObservableList<Peripheral> PeripheralList = null, Action<Peripheral, bool> manager = null, string emulate = null)
        {
            return StartScan(NamesToScan, new ScanFilter() { Name = NamesToScan, MaxRssi = int.MaxValue }, PeripheralList, manager, emulate);
        }

        public static bool StartScan(string NamesToScan, int MaxRssi, ObservableList<Peripheral> PeripheralList = null, Action<Peripheral, bool> manager = null, string emulate = null)
        {
            return StartScan(NamesToScan, new ScanFilter() { Name = NamesToScan, MaxRssi = MaxRssi }, PeripheralList, manager, emulate);
        }

        public static bool StartScan(string NamesToScan, int MaxRssi, int MaxBlindTime, ObservableList<Peripheral> PeripheralList = null, Action<Peripheral, bool> manager = null, string emulate = null)
        {
            return StartScan(NamesToScan, new ScanFilter() { Name = NamesToScan, MaxRssi = MaxRssi, MaxBlindTime= MaxBlindTime }, PeripheralList, manager, emulate);
        }

        /// <summary>
        /// Unlike the overloads above, this one keeps the scan's key separate from its name
        /// pattern.
        /// </summary>
        public static bool StartScan(string ScanName, string NamesToScan, int MaxRssi, int MaxBlindTime, ObservableList<Peripheral> PeripheralList = null, Action<Peripheral, bool> manager = null, string emulate = null)
        {
            return StartScan(ScanName, new ScanFilter() { Name = NamesToScan, MaxRssi = MaxRssi, MaxBlindTime = MaxBlindTime }, PeripheralList, manager, emulate);
        }


        /// <summary>
        /// Registers the scan and makes sure the shared scan is running. It returns false only when
        /// Bluetooth reports a state other than Available or Unknown, or when creating the scan
        /// throws. It returns true when the shared scan was already running. Registering under an
        /// existing name replaces that entry.
        /// </summary>
        public static bool StartScan(string ScanName, ScanFilter filter, ObservableList<Peripheral> PeripheralList = null, Action<Peripheral, bool> manager = null, string emulate = null)
        {
            if (emulate != null) Emulate = emulate;
            // In global mode nothing is added to ActiveScans; the request becomes a local view of
            // GlobalPeripheralList.
            if (IsGlobal)
            {
                lock (ActiveScans) return StartLocalScan(ScanName, filter, PeripheralList, manager);
            }
            // A null Central gives a null status, and the code goes on without returning false.
            var status = ShinyBLE.Central?.Status;
            if (status != null && status != AccessState.Available && status != AccessState.Unknown)
            {
                return false;
            }
            if (PeripheralList == null)
                PeripheralList = new ObservableList<Peripheral>();
            lock (ActiveScans) ActiveScans[ScanName] = new ScanResults() { filter = filter, Peripherals  = PeripheralList };
            

            // Each change item may be a whole List<Peripheral> or a single Peripheral, so both
            // shapes are unpacked into one manager call per peripheral: false for removed items,
            // true for added ones.
            if (manager != null) PeripheralList.CollectionChanged += (sender, args) =>
            {
                
                if (args.OldItems != null)
                {
                    foreach (var item in args.OldItems)
                        if (item is List<Peripheral> el)
                        {
                            foreach (Peripheral p in el)
                                manager(p, false);
                        }
                        else manager(item as Peripheral, false);
                }
                if (args.NewItems != null)
                {
                    foreach (var item in args.NewItems)
                        if (item is List<Peripheral> el)
                        {
                            foreach (Peripheral p in el)
                                manager(p, true);
                        }
                        else manager(item as Peripheral, true);
                }
            };

            // Double-checked under BtScanLock so that concurrent StartScan calls create only one
            // shared scan.
            if (btscan == null) lock (BtScanLock)
                if (btscan == null)
                {
                    try
                    {
                        // Results are gathered into one-second batches, so each handler run sees
                        // every advertisement from that second at once.
                        btscan = ShinyBLE.Central
                                  .Scan()
                                  .Buffer(TimeSpan.FromSeconds(1))
                                  .Synchronize()
                                  .Subscribe(results =>
                                  {
                                      lock (ProcessingLock)
                                      {
                                          // A batch that arrives while another is still being
                                          // processed is dropped; the next batch brings fresh
                                          // sightings.
                                          if (isProcessing) return;
                                          isProcessing = true;
                                      }

                                      try
                                      {
                                      lock (ActiveScans)
                                      {
                                      // New peripherals are gathered per scan key and added only
                                      // after the loop, with one AddRange per scan.
                                      Dictionary<string,List<Peripheral>> performAdd = null;
                           

                                      foreach (var result in results)
                                      {
                                          // Unnamed advertisements are ignored, because lists are
                                          // keyed by name.
                                          if (result.Peripheral.Name != null)
                                          {

                                              IEnumerable<KeyValuePair<string, ScanResults>> currentscans = ActiveScans.Where(kv => kv.Value.filter.Matches(result.Peripheral, result.Rssi));
                                              if (currentscans.Any())
                                              {
                                                  foreach (var kv in currentscans)                                                  
                                                  {
                                                  // The stored name is the trimmed one, so the lookup
                                                  // trims too. A peripheral already listed is
                                                  // refreshed in place rather than added again.
                                                  Peripheral per = kv.Value.Peripherals.SingleOrDefault(x => x.Name == result.Peripheral.Name.Trim());
                                                  if (per == null)
                                                  {
                                                      Peripheral perFound = new Peripheral()
                                                      {
                                                          Name = result.Peripheral.Name.Trim(),
                                                          Uuid = result.Peripheral.Uuid,
                                                          Rssi = result.Rssi,
                                                          LastDiscover = DateTime.Now
                                                      };

                                                    if (performAdd != null && performAdd.ContainsKey(kv.Key))
                                                      {
                                                      // The same peripheral can advertise several times in
                                                      // one batch, so only its first sighting is queued.
                                                      if (!performAdd[kv.Key].Any(pf => pf.Name == perFound.Name))
                                                        performAdd[kv.Key].Add(perFound);
                                                    }
                                                      else                                                    
                                                  {
                                                      if (performAdd == null)
                                                          performAdd = new Dictionary<string, List<Peripheral>>();
                                                    performAdd.Add(kv.Key,new List<Peripheral>() { perFound });
                                                  }

                                              }
                                              else
                                              {
                                                  // Updating LastDiscover keeps the entry from being
                                                  // pruned below; Rssi and Name raise PropertyChanged
                                                  // on the stored object.
                                                  per.Rssi = result.Rssi;
                                                  per.Name = result.Peripheral.Name.Trim();
                                                  per.LastDiscover = DateTime.Now;
                                              }
                                              }
                                          }
                                      }
                                      }

                        if (performAdd != null && performAdd.Any())
                        {
                            foreach (KeyValuePair<string,List<Peripheral>> ad in performAdd)
                            {
                                ActiveScans[ad.Key].Peripherals.AddRange(ad.Value);

                            }
                        }

                        // Prunes stale entries. Example: with MaxBlindTime 20, an entry last seen
                        // 25 seconds ago is removed and one seen 15 seconds ago stays.
                        foreach (var scan in ActiveScans)
                        {
                            // i advances only when nothing was removed, because RemoveAt shifts
                            // the next entry into slot i.
                            for (int i = 0; i < scan.Value.Peripherals.Count();)
                            {
                                if ((DateTime.Now - scan.Value.Peripherals[i].LastDiscover).TotalSeconds > scan.Value.filter.MaxBlindTime)
                                    scan.Value.Peripherals.RemoveAt(i);
                                else i++;
                            }
                        }
                                      }
                                      }
                                      finally
                                      {
                        // Runs even if processing throws, so one failed batch does not block every
                        // later one.
                        lock (ProcessingLock)
                            {
                                isProcessing = false;
                            }
                                      }
                        },ex =>
                        {
                            // On a scan error the flag is reset so a later subscription is not
                            // blocked, and, as this subscription has ended, btscan is released so a
                            // later StartScan starts a new one.
                            isProcessing = false;
                            lock (BtScanLock) btscan = null;
                            return;
                        });
                    }
                    catch (Exception)
                    {
                        // Setup failures are reported as false, and btscan stays null, so a later
                        // call can try again.
                        return false;
                    }
                }
            return true;
        }

        /// <summary>
        /// Builds a local scan over GlobalPeripheralList. A supplied list is cleared first, then
        /// refilled with the global entries that match the filter. Emulated names are then added
        /// with Rssi -90 without any filter check, and "*" entries are skipped.
        /// </summary>
        private static bool StartLocalScan(string ScanName, ScanFilter filter, ObservableList<Peripheral> PeripheralList, Action<Peripheral, bool> manager)
        {
            if (PeripheralList == null)
                PeripheralList = new ObservableList<Peripheral>();
            else
                PeripheralList.Clear(); 
            AddOrRemovePeripheral(true, PeripheralList, GlobalPeripheralList,manager, filter);
            if (!String.IsNullOrEmpty(Emulate))
            {
                foreach (string name in Emulate.Split(','))
                {

                    if (name != "*")
                    {
                        Peripheral p = new Peripheral()
                        {
                            Rssi = -90,
                            Name = name
                        };
                        PeripheralList.Add(p);
                        if (manager != null)
                            manager(p, true);
                    }
                }
            }
            // LocalScans is created once, and the forwarding handler on the global list is
            // attached only then. Each global addition or removal is passed to every registered
            // local scan.
            if (LocalScans == null)
            {
                LocalScans = new Dictionary<string, (ObservableList<Peripheral> PeripheralList, ScanFilter filter, Action<Peripheral, bool> manager)>();
                GlobalPeripheralList.CollectionChanged += (sender, args) =>
                {

                    if (args.OldItems != null)
                    {
                        foreach (var item in args.OldItems)
                        {
                            foreach (var v in LocalScans.Values)                            
                                AddOrRemovePeripheral(false, v.PeripheralList, item, v.manager, v.filter);
                        }
                    }
                    if (args.NewItems != null)
                    {
                        foreach (var item in args.NewItems)
                        {
                            foreach (var v in LocalScans.Values)                            
                                AddOrRemovePeripheral(true, v.PeripheralList, item, v.manager, v.filter);
                        }
                    }
                };
            }
            // Registering under an existing name replaces that entry.
            LocalScans[ScanName] = (PeripheralList, filter, manager);
            return true;
        }

        /// <summary>
        /// Adds or removes one peripheral, or each one in a collection, in a target list. Entries
        /// are matched by Name, so a name already present is not added twice. The filter is tested
        /// with rssi 0, so only its name, UUID or exact-name tests decide.
        /// </summary>
        private static void AddOrRemovePeripheral(bool isAdd, ObservableList<Peripheral> PeripheralList, object Periph, Action<Peripheral, bool> manager, ScanFilter filter = null)
        {
            if (Periph is IEnumerable<Peripheral> el)
            {
                foreach (Peripheral p in el)
                {
                    AddOrRemovePeripheral(isAdd, PeripheralList, p, manager, filter);
                }
                return;
            }
            
            Peripheral perf = (Peripheral) Periph;
            if (filter == null || filter.Matches(perf, 0))
            {
                Peripheral per = PeripheralList.SingleOrDefault(x => x.Name == perf.Name);
                if (isAdd)
                {
                    if (per == null)
                    {
                        PeripheralList.Add(perf);
                        if (manager != null) manager(perf, true);
                    }
                }
                else
                {
                    if (per != null)
                    {
                        PeripheralList.Remove(per);
                        // The manager receives the peripheral passed in, not the stored entry that
                        // was removed.
                        if (manager != null) manager(perf, false);
                    }
                }
            }
        }
        /// <summary>
        /// In global mode only the local registration is removed, and the shared scan keeps feeding
        /// the global list. A null name clears every scan and disposes the shared scan. A named
        /// scan disposes the shared scan only when it was the last one.
        /// </summary>
        public static void StopScan(string ScanName = null)
        {
            if (IsGlobal)
            {
                lock (ActiveScans) StopLocalScan(ScanName);
                return;
            }
            if (ScanName == null)
            {
                lock (ActiveScans) ActiveScans.Clear();
                btscan?.Dispose();
                btscan = null;
            }
            else
            {
                if (ActiveScans.ContainsKey(ScanName))
                {
                    lock (ActiveScans) ActiveScans.Remove(ScanName);
                    if (ActiveScans.Count() == 0)
                    {
                        // The count is checked again under BtScanLock so that a scan registered in
                        // between keeps the shared scan running.
                        lock (BtScanLock) { if (ActiveScans.Count == 0) {
                                btscan?.Dispose();
                                btscan = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Local scans by name: target list, filter and callback. Stays null until the first local
        /// scan.
        /// </summary>
        static Dictionary<string, (ObservableList<Peripheral> PeripheralList, ScanFilter filter, Action<Peripheral, bool> manager)> LocalScans = null;
        private static void StopLocalScan(string scanName)
        {
            if (LocalScans != null)
            {
                if (scanName == null)
                    LocalScans.Clear();
                else
                {
                    if (LocalScans.ContainsKey(scanName))
                        LocalScans.Remove(scanName);
                }
            }
        }

        /// <summary>
        /// Local scans are cleared before the global list, so its removal events reach no local
        /// list. IsGlobal is reset first so that StopScan disposes the shared scan instead of
        /// removing a local entry.
        /// </summary>
        public static void StopGlobalScan()
        {
            lock (ActiveScans)
            {
                LocalScans?.Clear();
                IsGlobal = false;
                GlobalPeripheralList.Clear();
            }
            StopScan();
        }

        /// <summary>
        /// Turns a collection change into manager calls in the same way as the handler attached in
        /// StartScan: false for each removed peripheral and true for each added one.
        /// </summary>
        private static void Manager(System.Collections.Specialized.NotifyCollectionChangedEventArgs args, Action<Peripheral,bool> manager)
        {
            if (args.OldItems != null)
            {
                foreach (var item in args.OldItems)
                    if (item is List<Peripheral> el)
                    {
                        foreach (Peripheral p in el)
                            manager(p, false);
                    }
                    else manager(item as Peripheral, false);
            }
            if (args.NewItems != null)
            {
                foreach (var item in args.NewItems)
                    if (item is List<Peripheral> el)
                    {
                        foreach (Peripheral p in el)
                            manager(p, true);
                    }
                    else manager(item as Peripheral, true);
            }
        }

    }
}
