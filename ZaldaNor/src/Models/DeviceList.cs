/*
 * Keeps the live list of discovered devices and the grouping of those devices into links. Search
 * broadcasts go out through VPClient.Writer, and the answers arrive through VPClient.Reader
 * events, where new addresses are added, changed ones are replaced and answering devices are muted
 * with MuteToken. Each add or remove recalculates UpdateProgress and restarts a one-shot
 * one-second timer, so RegenerateLinkList runs once after changes settle and then raises
 * LinkedListUpdated. ListLock guards Devices, LinksLock guards Links, and an optional background
 * loop drops devices that have not been seen recently.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using ZaldaNor.Models.Devices;
using ZaldaNor.Packages.Request;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Packages.Request.CommandRequest;
using ZaldaNor.Packages;
using ZaldaNor.Packages.LegacyVPProtocol;
using ZaldaNor.Packages.Response;
using ZaldaNor.Packages.LegacyVPProtocol.Request;
using ZaldaNor.Packages.LegacyVPProtocol.Response;
using System.Timers;
using ZaldaNor.Models.Interfaces.Configurations;
using System.ComponentModel;

namespace ZaldaNor.Models
{
    public class DeviceList : IEnumerable<VPDevice>
    {
        private bool _autoClean = false;
        /// <summary>
        /// Setting true starts the cleaning loop unless it is already running, so repeated toggling
        /// never starts a second loop; setting false lets the running loop exit after its current
        /// pass, within about a second.
        /// </summary>
        public bool AutoClean
        {
            get { return _autoClean; }
            set
            {
                _autoClean = value;
                if (AutoClean)
                    if (!cleanWorker.IsBusy)
                        cleanWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Milliseconds since LastSeen after which the cleaning loop removes a device.
        /// </summary>
        public int AutoCleanExpireTime { get; set; } = 3000;

        /// <summary>
        /// Taken around the address check in IsNewDevice and around device replacement in the
        /// legacy handler, so an address check waits while a device is being swapped out.
        /// </summary>
        private object LockForAddingFromExistingDevice = new object();
        public event Action ListUpdated;
        public event Action LinkedListUpdated;
        public event Action ProgressUpdated;

        private object ListLock = new object();

        List<VPDevice> Devices { get; set; } = new List<VPDevice>();
        /// <summary>
        /// Builds a new collection on each call; later changes to the list do not show in it.
        /// </summary>
        public ObservableCollection<VPDevice> ObservableList
        {
            get
            {
                ObservableCollection<VPDevice> oc;
                lock (ListLock)
                {
                    oc = new ObservableCollection<VPDevice>(this.Devices);
                }
                return oc;
            }
        }
        public List<VPDevice> Copy()
        {
            lock (ListLock)
            {
                return this.Devices.ToList();
            }
        }
        /// <summary>
        /// Error devices count as finished when UpdateProgress is computed; this list is not
        /// guarded by ListLock.
        /// </summary>
        public List<VPDevice> ErrorDevices { get; set; } = new List<VPDevice>();
        public List<DeviceLink> Links { get; set; } = new List<DeviceLink>();
        private object LinksLock = new object();

        private float _updateProgress;
        public float UpdateProgress
        {
            get { return _updateProgress; }
            set
            {
                _updateProgress = value;
                ProgressUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Debounce timer: one-shot and restarted by DeviceUpdated, so link regeneration fires 1000
        /// ms after the last change rather than once per change.
        /// </summary>
        Timer timer = new Timer();
        Timer broadcastTimer = new Timer(1100);

        BackgroundWorker cleanWorker = new BackgroundWorker();

        /// <summary>
        /// Random value from 0 to 65534, sent with each search request and used again when muting
        /// the devices that answer.
        /// </summary>
        ushort MuteToken = (ushort)(new Random().Next(0, UInt16.MaxValue));

        internal DeviceList()
        {
            timer.Elapsed += Timer_Elapsed;
            broadcastTimer.Elapsed += broadcastPeriod;
            this.broadcastTimer.Start();
            this.timer.Interval = 1000;
            timer.AutoReset = false;

            VPClient.Reader.packageReceived += Reader_packageReceived;
            VPClient.Reader.legacyPackageReceived += Reader_legacyPackageReceived;

            cleanWorker.DoWork += CleanWorker_DoWork;
        }

        /// <summary>
        /// Runs on a background thread. Devices are scanned on a copy taken under ListLock, and the
        /// removal step takes the lock again.
        /// </summary>
        private void CleanWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (AutoClean)
            {
                List<VPDevice> RemoveDevices = new List<VPDevice>();
                foreach (var dev in this.Copy())
                {
                    // Example: with AutoCleanExpireTime 3000, a device last seen 3.5 s ago is
                    // removed and one seen 2 s ago stays.
                    if (DateTime.Now - dev.LastSeen > TimeSpan.FromMilliseconds(AutoCleanExpireTime))
                    {
                        RemoveDevices.Add(dev);
                    }
                }

                if (RemoveDevices.Count > 0)
                {
                    // Remove takes ListLock again; the lock is re-entrant on this thread, and
                    // holding it here keeps the whole batch of removals from interleaving with
                    // other list changes.
                    lock (ListLock)
                    {
                        foreach (var device in RemoveDevices)
                        {

                            this.Remove(device);
                        }
                    }
                }
                System.Threading.Thread.Sleep(1000);
            }
        }

        int InvalidVPLResponse = 0;
        int lastInvalidVPLResponse = 0;
        bool fixedNumberOfInvalidResponses = false;
        int VPSearchResponses = 0;

        private void broadcastPeriod(object sender, ElapsedEventArgs e)
        {
            if (lastInvalidVPLResponse == InvalidVPLResponse)
                fixedNumberOfInvalidResponses = true;
            else
                fixedNumberOfInvalidResponses = false;

            lastInvalidVPLResponse = InvalidVPLResponse;
            InvalidVPLResponse = 0;

        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            RegenerateLinkList();
        }

        /// <summary>
        /// Compares by IPAddress equality, whereas Add compares the addresses' string forms.
        /// </summary>
        private bool IsNewDevice(IPAddress from)
        {
            lock (LockForAddingFromExistingDevice)
            {
                lock (ListLock)
                {
                    foreach (VPDevice v in this.Devices)
                    {
                        if (v.IP.Equals(from))
                            return false;
                    }
                    return true;
                }
            }
        }

        private void Reader_packageReceived(VPPackage obj)
        {
            if (obj is VPSearchResponse)
            {

                // A new address is added and VPSearchResponses records the list size after it.
                if (IsNewDevice((obj as VPSearchResponse).From))
                {
                    this.Add(VPDevice.FromSearchResponse(obj as VPSearchResponse));
                    VPSearchResponses = this.Devices.Count();
                }
                else
                {
                    // With at least VPSearchResponses + InvalidVPLResponse entries, entries with
                    // this address are removed; otherwise one more is added. Example: 6 devices,
                    // VPSearchResponses 4, InvalidVPLResponse 1: 6 >= 5, the loop runs for i = 1
                    // only and removes one entry, then the counter becomes 2.
                    if ((obj as VPSearchResponse).From.Equals(IPAddress.Parse("2.0.0.0")))
                    {
                        if (this.Devices.Count() >= VPSearchResponses + InvalidVPLResponse)
                            for (int i = 1; i < this.Devices.Count() - VPSearchResponses; i++)
                                this.Remove(this.Where(o => o.IP.Equals(obj.From)).First());
                        else
                            this.Add(VPDevice.FromSearchResponse(obj as VPSearchResponse));
                        InvalidVPLResponse++;
                    }
                    else
                    {
                        VPDevice temp = this.Where(o => o.IP.Equals(obj.From)).First();

                        // When the bootloader flag differs, the entry is replaced by an object
                        // built from the old device and the new response.
                        if (temp.IsInBootloader != (obj as VPSearchResponse).Header.IsBootloader)
                        {
                            VPDevice oldDev = this.Where(o => o.IP.Equals(obj.From)).First();
                            this.Remove(oldDev);
                            this.Add(VPDevice.FromExistingDevice(oldDev, obj as VPSearchResponse));
                        }
                    }
                }

                if (!obj.From.Equals(IPAddress.Parse("2.0.0.0")))
                {
                    VPDevice vd = this.Where(o => o.IP.Equals((obj as VPSearchResponse).From)).First();
                    if (vd != null && vd is IMuteCommand)
                        (vd as IMuteCommand).Mute(true, MuteToken);
                }
            }
        }

        private void Reader_legacyPackageReceived(LegacyVPPackage obj)
        {
            if (obj is LegacyVPSearchResponse)
            {
                // Legacy answers are keyed on the header's source address rather than on From.
                if (IsNewDevice((obj as LegacyVPSearchResponse).Header.SourceIP))
                {
                    this.Add(VPDevice.FromSearchResponse(obj as LegacyVPSearchResponse));
                }
                else
                {
                    VPDevice temp = this.Where(o => o.IP.Equals(obj.Header.SourceIP)).First();
                    // A change of reported device type replaces the entry; the lock keeps
                    // IsNewDevice on other threads waiting until the swap is done.
                    if (temp.DeviceId != (obj as LegacyVPSearchResponse).DeviceType)
                    {
                        lock (LockForAddingFromExistingDevice)
                        {
                            VPDevice oldDev = this.Where(o => o.IP.Equals(obj.Header.SourceIP)).First();
                            this.Remove(oldDev);
                            this.Add(VPDevice.FromExistingDevice(oldDev, obj as LegacyVPSearchResponse));
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Sends a current-protocol and a legacy broadcast search; answers are handled later by the
        /// reader handlers, not returned here.
        /// </summary>
        public void SerachForDevices()
        {
            // With an empty list the token changes before searching, so the following mutes use a
            // value different from the previous search.
            if (!this.Devices.Any())
                MuteToken++;

            VPSearchRequest vps = new VPSearchRequest(IPAddress.Broadcast, MuteToken);
            VPClient.Writer.PushPackage(vps);

            LegacyVPSearchRequest lgcSr = new LegacyVPSearchRequest();
            VPClient.Writer.PushPackage(lgcSr);
        }

        /// <summary>
        /// Adds a new VPdevice to the list 
        /// </summary>
        public void Add(VPDevice newDev)
        {
            lock (ListLock)
            {
                if (this.Devices.Where(o => o.IP.ToString().Equals(newDev.IP.ToString())).Count() == 0) //if not in list
                {
                    this.Devices.Add(newDev);
                    newDev.ConfigurationFetchedUpdated += NewDev_ConfigurationFetchedUpdated;
                }
                else if (fixedNumberOfInvalidResponses)
                {
                    if (newDev.IP.Equals(IPAddress.Parse("2.0.0.0")))
                    {
                        this.Devices.Add(newDev);
                        newDev.ConfigurationFetchedUpdated += NewDev_ConfigurationFetchedUpdated;
                    }
                }
            }
            ListUpdated?.Invoke();
            NewDev_ConfigurationFetchedUpdated();
        }

        public void AddErrorDevice(VPDevice newDev)
        {
            ErrorDevices.Add(newDev);
            NewDev_ConfigurationFetchedUpdated();
        }

        public void RemoveErrorDevice(VPDevice newDev)
        {
            ErrorDevices.Remove(newDev);
            NewDev_ConfigurationFetchedUpdated();
        }

        public void Remove(VPDevice dev)
        {
            lock (ListLock)
            {
                // The device is disposed and unsubscribed so it no longer drives progress updates.
                dev.Dispose();
                this.Devices.Remove(dev);
                dev.ConfigurationFetchedUpdated -= NewDev_ConfigurationFetchedUpdated;
            }
            DeviceUpdated();
            ListUpdated?.Invoke();
            NewDev_ConfigurationFetchedUpdated();
        }

        public void Clear()
        {
            lock (ListLock)
            {
                foreach (var o in this.Devices)
                {
                    o.Dispose();
                    o.ConfigurationFetchedUpdated -= NewDev_ConfigurationFetchedUpdated;
                }
                this.Devices.Clear();
            }
            DeviceUpdated();
            ListUpdated?.Invoke();
            NewDev_ConfigurationFetchedUpdated();
        }

        /// <summary>
        /// Returns the position of the first link containing the device, or null when no link holds
        /// it.
        /// </summary>
        public int? IndexOfList(VPDevice dev)
        {
            lock (LinksLock)
            {
                foreach (var o in Links)
                {
                    if (o.Devices.Contains(dev))
                    {
                        return Links.IndexOf(o);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the device's position in its link once the link's devices are ordered by how
        /// many MACs they see on the secondary port, most first; null when the device is in no link
        /// or its MAC list is null. Example: counts 3, 1, 2 order as 3, 2, 1, so the device with 1
        /// gets index 2.
        /// </summary>
        public int? ChainIndex(VPDevice dev)
        {
            lock (LinksLock)
            {
                foreach (var o in Links)
                {
                    if (o.Devices.Contains(dev) && (dev as IMacsOnSecondaryPortCommand).MacsOnSecoundaryPort != null)
                    {
                        var macsSorted = from t in o.Devices
                                         orderby(t as IMacsOnSecondaryPortCommand).MacsOnSecoundaryPort.Count descending
                                         select t;
                        return macsSorted.ToList().IndexOf(dev);
                    }
                }
                return null;
            }
        }

        private void NewDev_ConfigurationFetchedUpdated()
        {
            // Example: 3 fetched devices plus 1 error device out of 8 give (3 + 1) / 8 = 0.5.
            if (Devices.Count == 0)
                return;

            try
            {
                var tempDev = this.Copy();
                float devCountReady = tempDev.Where(o => o.IsConfigurationFetched).Count();
                float totalReady = (devCountReady + ErrorDevices.Count()) / tempDev.Count();
                // NaN comes from 0 / 0 when the copy is empty, as when the list is emptied after
                // the count check above.
                if (float.IsNaN(totalReady))
                    this.UpdateProgress = 0;
                else
                    this.UpdateProgress = totalReady;

                // Also restarts the link debounce timer; any exception is swallowed so a progress
                // failure never reaches the caller.
                DeviceUpdated();
            }
            catch (Exception e)
            {

            }
        }

        private void DeviceUpdated()
        {
            try
            {
                timer.Stop();
                timer.Start();
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Rebuilds all links from scratch. Devices seeing the most MACs on their secondary port go
        /// first; each joins every existing link whose MAC set holds its own current MAC, or else
        /// starts a link seeded with its secondary-port MACs. Example: A sees B and C, so A goes
        /// first and creates a link with their MACs; B and C, seeing fewer, then join A's link by
        /// their own MACs.
        /// </summary>
        private void RegenerateLinkList()
        {
            lock (LinksLock)
            {
                foreach (DeviceLink l in Links)
                    l.Dispose();

                Links.Clear();
                try
                {
                    var sortedMacDevices = from t in this.Copy()
                                           where t is IMacsOnSecondaryPortCommand && t is IMacAddressConfiguration && t.IsConfigurationFetched
                                           orderby ((t as IMacsOnSecondaryPortCommand).MacsOnSecoundaryPort.Count) descending
                                           select t as VPDevice;

                    foreach (var dev in sortedMacDevices)
                    {

                        bool added = false;
                        foreach (var l in Links)
                        {
                            if (l.ContainsMac((dev as IMacAddressConfiguration).CurrentMacAddress))
                            {
                                added = true;
                                l.Add(dev);
                            }
                        }
                        if (!added)
                        {
                            DeviceLink newlink = new DeviceLink();
                            foreach (var mac_addr in (dev as IMacsOnSecondaryPortCommand).MacsOnSecoundaryPort)
                            {
                                newlink.AddMac(new PhysicalAddress(mac_addr.Address));
                            }
                            newlink.Add(dev);
                            Links.Add(newlink);

                        }
                    }
                }
                catch (Exception e)
                {
                    // On failure the partly built Links is kept and LinkedListUpdated is still
                    // raised.
                    Console.WriteLine("Links could not be rebuilt: {0}", e);
                }
            }
            this.LinkedListUpdated?.Invoke();
        }

        /// <summary>
        /// ListLock stays held for the whole enumeration until it ends or the enumerator is
        /// disposed, so LINQ calls such as Where(...).First() block list changes from other threads
        /// while they run.
        /// </summary>
        public IEnumerator<VPDevice> GetEnumerator()
        {
            lock (ListLock)
            {
                foreach (var o in this.Devices)
                {

                    yield return o;
                }

            }
        }

        /// <summary>
        /// The lock covers only obtaining the list's enumerator, not the iteration.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (ListLock)
                return this.Devices.GetEnumerator();
        }

        /// <summary>
        /// Broadcast to every device on the network at once, not only the listed ones.
        /// </summary>
        public void SetFactoryDefaultAll()
        {
            VPCommand_SetFactoryDefault vpfd = new VPCommand_SetFactoryDefault(IPAddress.Broadcast);
            VPClient.Writer.PushPackage(vpfd);
        }

        public void ResetAll()
        {
            VPCommandRequest vpfd = new VPCommandRequest(IPAddress.Broadcast, VP_COMMAND_TYPES.CT_REBOOT, null);
            VPClient.Writer.PushPackage(vpfd);
        }

    }
}
