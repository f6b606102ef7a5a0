/*
 * Presents the device links as a list of per-link view models and lets the user read and change
 * settings for every device in a link at once. LinksViewModel listens to the device collection's
 * progress and link-list events. It rebuilds its list only when no device-list update is running
 * and no device is in a firmware update; otherwise it only refreshes the progress properties. Each
 * LinkViewModel listens to its own link, rebuilds the name lists for modes, frequencies and color
 * calibrations, and shows a shared value only while all capable devices agree. Setting a value
 * sends it to every device in the link that supports that setting, and an old LinkViewModel must
 * have Dispose called so its link stops calling back into it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZaldaNor;
using ZaldaNor.Models;

namespace ObdaDex.ViewModels.Links
{
    /// <summary>
    /// Keeps one LinkViewModel per entry in VPClient.Devices.Links and brings the list up to date
    /// when the device collection raises the events subscribed in the constructor.
    /// </summary>
    class LinksViewModel : BaseViewModel
    {
        public List<LinkViewModel> Links { get; set; } = new List<LinkViewModel>();
        /// <summary>
        /// Makes GenerateData rebuilds, which run on thread-pool threads, take turns, so two
        /// rebuilds never dispose and refill Links at the same time.
        /// </summary>
        private object linkLock = new object();

        /// <summary>
        /// Works in one direction only: the getter always returns null, and the setter gathers the
        /// devices of every selected link into App.SelectedDevices. For example, selecting two
        /// links with 2 and 3 devices gives an array of 5 devices, in selection order and then
        /// device order.
        /// </summary>
        public object[] SelectedLinks
        {
            get => null;
            set
            {
                // A null selection leaves App.SelectedDevices as it was rather than clearing it.
                if (value == null)
                    return;


                List<ZaldaNor.Models.Devices.VPDevice> devices = new List<ZaldaNor.Models.Devices.VPDevice>();
                // The value must be enumerable as objects and each item must be a LinkViewModel;
                // otherwise an as cast yields null and the loop throws.
                foreach (ZaldaNor.Models.DeviceLink link in (value as IEnumerable<object>).Select(o => (o as LinkViewModel).Link))
                {
                    foreach (ZaldaNor.Models.Devices.VPDevice device in link.Devices)
                    {
                        devices.Add(device);
                    }
                }
                // Each call puts a new array in App.SelectedDevices.
                App.SelectedDevices = devices.ToArray();
            }
        }

        /// <summary>
        /// True while the collection reports progress below 1 and holds at least one device, so an
        /// empty collection never shows as busy. For example, progress 0.4 with 3 devices gives
        /// true, and progress 1.0 gives false.
        /// </summary>
        public bool IsInProgress => (VPClient.Devices.UpdateProgress < 1) && VPClient.Devices.Count() > 0;
        /// <summary>
        /// Passes on the raw progress value; IsInProgress treats 1 as finished.
        /// </summary>
        public float CurrentProgress => VPClient.Devices.UpdateProgress;

        /// <summary>
        /// Both events route to UpdateList, and the direct call afterwards fills the list from the
        /// current state without waiting for the first event.
        /// </summary>
        public LinksViewModel()
        {
            VPClient.Devices.ProgressUpdated += UpdateList;
            VPClient.Devices.LinkedListUpdated += UpdateList;
            UpdateList();
        }

        /// <summary>
        /// Runs for both progress and link-list events. The list is rebuilt only when both checks
        /// pass, so links are not rebuilt while devices are still being counted or are in a
        /// firmware update. The progress properties are raised on every call, so a progress display
        /// keeps moving.
        /// </summary>
        void UpdateList()
        {
            if (!IsInProgress && !AreDevicesInFirmwareUpdate())
                GenerateData();

            // Raised at once, while GenerateData may still be running on a worker thread; Links is
            // announced separately when the rebuild finishes.
            NotifyPropertyChanged("CurrentProgress");
            NotifyPropertyChanged("IsInProgress");
        }

        /// <summary>
        /// Rebuilds the whole list on a worker thread. The snapshot of links is taken inside the
        /// lock, so the rebuild that runs last shows the newest links. async void means an
        /// exception thrown here is never observed by the caller.
        /// </summary>
        private async void GenerateData()
        {
            await Task.Run(() =>
            {
                lock (linkLock)
                {
                    // ToList takes a copy, so changes to VPClient.Devices.Links after this point
                    // do not affect this rebuild.
                    List<ZaldaNor.Models.DeviceLink> tempLinks = VPClient.Devices.Links.ToList();
                    // Each old view model is disposed so that it unsubscribes from its link's
                    // LinkInfoUpdated event. The loop walks a copy of Links, and any exception
                    // raised while disposing is dropped so the rebuild still goes on.
                    try
                    {
                        foreach (LinkViewModel l in Links.ToList())
                        {
                            l.Dispose();
                        }
                    }
                    catch { }

                    Links.Clear();
                    // Links becomes a new list instance, so the "Links" notification below hands
                    // listeners a different object than before.
                    Links = new List<LinkViewModel>();

                    foreach (ZaldaNor.Models.DeviceLink p in tempLinks)
                    {
                        Links.Add(new LinkViewModel(p));
                    }

                    // Raised from the worker thread while the lock is still held.
                    NotifyPropertyChanged("Links");
                }
            });
        }

        /// <summary>
        /// A single busy device is enough to hold back the rebuild in UpdateList; an empty
        /// collection gives false.
        /// </summary>
        bool AreDevicesInFirmwareUpdate()
        {
            // A device counts as busy in the Updating, FirmwareTransfered or WaitingForReboot states.
            // Every device is cast to IUpdateFirmware, so each one must implement it.
            return VPClient.Devices.Where(o => ((o as ZaldaNor.Models.Interfaces.IUpdateFirmware).UpdateStatus == ZaldaNor.Models.Interfaces.FirmwareUpdateStatus.Updating) || ((o as ZaldaNor.Models.Interfaces.IUpdateFirmware).UpdateStatus == ZaldaNor.Models.Interfaces.FirmwareUpdateStatus.FirmwareTransfered) || ((o as ZaldaNor.Models.Interfaces.IUpdateFirmware).UpdateStatus == ZaldaNor.Models.Interfaces.FirmwareUpdateStatus.WaitingForReboot)).Count() > 0;
        }
    }

    /// <summary>
    /// Wraps one DeviceLink. Each settings group reads and writes only the devices that implement
    /// that group's interface; the other devices in the link are left out of both the shared value
    /// and the update.
    /// </summary>
    internal class LinkViewModel : BaseViewModel
    {

        #region Properties

        /// <summary>
        /// One-based position of this link in the current link list; if the link is no longer in
        /// the list, IndexOf returns -1 and this gives 0.
        /// </summary>
        public int? LinkIndex => VPClient.Devices.Links.IndexOf(Link) + 1;

        /// <summary>
        /// Counted again on every read, so it follows changes to the link's devices.
        /// </summary>
        public int? DevicesInLink => Link.Devices.Count();

        //Modes
        public System.Collections.ObjectModel.ObservableCollection<string> AvailableModes => _availableModes;
        /// <summary>
        /// Stays null until UpdateModes runs for a link with at least one mode-capable device.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<string> _availableModes;
        public bool ModeEditable => Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IModeConfiguration).Count() > 0;

        /// <summary>
        /// Returns the shared current mode name when all mode-capable devices agree. It returns
        /// null when any of them differs or when no mode names have been gathered. For example,
        /// devices in "A", "A", "B" stop the loop at the third device and give null, while "A", "A"
        /// gives "A".
        /// </summary>
        public string Mode
        {
            get
            {
                if (_availableModes != null && _availableModes.Count > 0)
                {
                    string mode = null;
                    bool allEqual = true;

                    foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(u => u is ZaldaNor.Models.Interfaces.Configurations.IModeConfiguration).ToList())
                    {
                        // The first device sets the name that the rest are compared against.
                        if (mode == null) mode = (o as ZaldaNor.Models.Interfaces.Configurations.IModeConfiguration).CurrentMode.Name;
                        if (!mode.Equals((o as ZaldaNor.Models.Interfaces.Configurations.IModeConfiguration).CurrentMode.Name))
                        {
                            allEqual = false;
                            break;
                        }
                    }
                    if (allEqual) return mode;
                }
                return null;
            }

            // For each mode-capable device, looks for a mode with the chosen name in that device's
            // own options and applies the first match. Devices without that name keep their
            // current mode, so the link can end up mixed, and then the getter returns null.
            set
            {
                foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IModeConfiguration).ToList())
                {
                    var output = (o as ZaldaNor.Models.Interfaces.Configurations.IModeConfiguration).AvailableModeConfigurations.Where(c => c.Name.Equals(value));
                    if (output.Count() > 0)
                        (o as ZaldaNor.Models.Interfaces.Configurations.IModeConfiguration).SetMode(output.First(), null);
                }
            }
        }
        

        /// <summary>
        /// Builds the union of mode names across the capable devices, without duplicates, in the
        /// order they are first seen. For example, a device offering X, Y and another offering Y, Z
        /// give X, Y, Z. With no capable device it returns early and leaves the existing list
        /// untouched.
        /// </summary>
        void UpdateModes()
        {
            if (Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IModeConfiguration).Count() == 0) return;

            // Empties the old collection before it is replaced, so anything still holding the
            // previous instance sees it emptied.
            if (_availableModes != null)
                _availableModes.Clear();

            System.Collections.ObjectModel.ObservableCollection<string> availableModes = new System.Collections.ObjectModel.ObservableCollection<string>();
            foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IModeConfiguration).ToList())
            {
                foreach (ZaldaNor.Packages.Response.GetConfigurationInfoResponses.ModeConfiguration c in (o as ZaldaNor.Models.Interfaces.Configurations.IModeConfiguration).AvailableModeConfigurations)
                {
                    if (!availableModes.Contains(c.Name))
                        availableModes.Add(c.Name);
                }
            }
            // AvailableModes is raised before Mode because the Mode getter returns a value only
            // once the new list is in place and not empty.
            _availableModes = availableModes;
            NotifyPropertyChanged("AvailableModes");
            NotifyPropertyChanged("Mode");
        }

        //Frequencies
        public System.Collections.ObjectModel.ObservableCollection<string> AvailableFrequencies => _availableFrequencies;
        System.Collections.ObjectModel.ObservableCollection<string> _availableFrequencies;
        /// <summary>
        /// True when at least one device in the link supports frequency settings.
        /// </summary>
        public bool FrequencyEditable => Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IFrequencyConfiguration).Count() > 0;

        /// <summary>
        /// Follows the same agreement rule as Mode, using each frequency-capable device's
        /// CurrentFrequency name.
        /// </summary>
        public string Frequency
        {
            get
            {
                if (_availableFrequencies != null && _availableFrequencies.Count > 0)
                {
                    string frequency = null;
                    bool allEqual = true;

                    foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(u => u is ZaldaNor.Models.Interfaces.Configurations.IFrequencyConfiguration).ToList())
                    {
                        if (frequency == null) frequency = (o as ZaldaNor.Models.Interfaces.Configurations.IFrequencyConfiguration).CurrentFrequency.Name;
                        if (!frequency.Equals((o as ZaldaNor.Models.Interfaces.Configurations.IFrequencyConfiguration).CurrentFrequency.Name))
                        {
                            allEqual = false;
                            break;
                        }
                    }
                    if (allEqual) return frequency;
                }
                return null;
            }

            set
            {
                // A device applies the value only if its own frequency options contain that name;
                // the other devices keep their current frequency.
                foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IFrequencyConfiguration).ToList())
                {
                    var output = (o as ZaldaNor.Models.Interfaces.Configurations.IFrequencyConfiguration).AvailableFrequencyConfigurations.Where(c => c.Name.Equals(value));
                    if (output.Count() > 0)
                        (o as ZaldaNor.Models.Interfaces.Configurations.IFrequencyConfiguration).SetFrequency(output.First(), null);
                }
            }
        }
        /// <summary>
        /// Collects the frequency names of all capable devices, without duplicates, in the order
        /// they are first seen, then raises the list before the value that depends on it.
        /// </summary>
        void UpdateFrequency()
        {
            if (Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IFrequencyConfiguration).Count() == 0) return;

            if (_availableFrequencies != null)
                _availableFrequencies.Clear();

            System.Collections.ObjectModel.ObservableCollection<string> availableFrequency = new System.Collections.ObjectModel.ObservableCollection<string>();
            foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IFrequencyConfiguration).ToList())
            {
                foreach (ZaldaNor.Packages.Response.GetConfigurationInfoResponses.FrequencyConfiguration c in (o as ZaldaNor.Models.Interfaces.Configurations.IFrequencyConfiguration).AvailableFrequencyConfigurations)
                {
                    if (!availableFrequency.Contains(c.Name))
                        availableFrequency.Add(c.Name);
                }
            }
            _availableFrequencies = availableFrequency;
            NotifyPropertyChanged("AvailableFrequencies");
            NotifyPropertyChanged("Frequency");
        }

        //Color Calibration
        public System.Collections.ObjectModel.ObservableCollection<string> AvailableColorCalibrations => _availableColorCalibrations;
        System.Collections.ObjectModel.ObservableCollection<string> _availableColorCalibrations;
        /// <summary>
        /// True when at least one device in the link supports color calibration settings.
        /// </summary>
        public bool ColorCalibrationEditable => Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IColorCalibrationModeConfiguration).Count() > 0;

        /// <summary>
        /// Follows the same agreement rule as Mode, using CurrentColorCalibrationMode names.
        /// </summary>
        public string ColorCalibration
        {
            get
            {
                if (_availableColorCalibrations != null && _availableColorCalibrations.Count > 0)
                {
                    string colorCalibration = null;
                    bool allEqual = true;

                    foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(u => u is ZaldaNor.Models.Interfaces.Configurations.IColorCalibrationModeConfiguration).ToList())
                    {
                        if (colorCalibration == null) colorCalibration = (o as ZaldaNor.Models.Interfaces.Configurations.IColorCalibrationModeConfiguration).CurrentColorCalibrationMode.Name;
                        if (!colorCalibration.Equals((o as ZaldaNor.Models.Interfaces.Configurations.IColorCalibrationModeConfiguration).CurrentColorCalibrationMode.Name))
                        {
                            allEqual = false;
                            break;
                        }
                    }
                    if (allEqual) return colorCalibration;
                }
                return null;
            }

            set
            {
                foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IColorCalibrationModeConfiguration).ToList())
                {
                    var output = (o as ZaldaNor.Models.Interfaces.Configurations.IColorCalibrationModeConfiguration).AvailableColorCalibrationConfigurations.Where(c => c.Name.Equals(value));
                    if (output.Count() > 0)
                        (o as ZaldaNor.Models.Interfaces.Configurations.IColorCalibrationModeConfiguration).SetColorCalibrationMode(output.First(), null);
                }
            }
        }

        /// <summary>
        /// Gathers color calibration names the same way UpdateModes gathers mode names, and returns
        /// early when no device is capable.
        /// </summary>
        void UpdateColorCalibration()
        {
            if (Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IColorCalibrationModeConfiguration).Count() == 0) return;

            if (_availableColorCalibrations != null)
                _availableColorCalibrations.Clear();

            System.Collections.ObjectModel.ObservableCollection<string> availableColorCalibration = new System.Collections.ObjectModel.ObservableCollection<string>();
            foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IColorCalibrationModeConfiguration).ToList())
            {
                foreach (ZaldaNor.Packages.Response.GetConfigurationInfoResponses.ColorCalibrationConfiguration c in (o as ZaldaNor.Models.Interfaces.Configurations.IColorCalibrationModeConfiguration).AvailableColorCalibrationConfigurations)
                {
                    if (!availableColorCalibration.Contains(c.Name))
                        availableColorCalibration.Add(c.Name);
                }
            }
            _availableColorCalibrations = availableColorCalibration;
            NotifyPropertyChanged("AvailableColorCalibrations");
            NotifyPropertyChanged("ColorCalibration");
        }

        //Flip
        public bool FlipEnabled => Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IFlipConfiguration).Count() > 0;
        /// <summary>
        /// Returns false when no device supports flipping, and the shared value when all capable
        /// devices agree. It returns null when they differ, for example true, true, false gives
        /// null.
        /// </summary>
        public bool? Flip {
            get
            {
                if (Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IFlipConfiguration).Count() == 0) return false;

                bool? flip = null;

                foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(o => (o is ZaldaNor.Models.Interfaces.Configurations.IFlipConfiguration)).ToList())
                {
                    if (flip == null) flip = (o as ZaldaNor.Models.Interfaces.Configurations.IFlipConfiguration).Flip;

                    if (flip != (o as ZaldaNor.Models.Interfaces.Configurations.IFlipConfiguration).Flip) 
                    {
                        flip = null;
                        break;
                    }
                }
                return flip;
            }

            set
            {
                // A null value carries no setting and is ignored; true or false is sent to every
                // flip-capable device.
                if (value == null) return;
                foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IFlipConfiguration).ToList())
                {
                    (o as ZaldaNor.Models.Interfaces.Configurations.IFlipConfiguration).SetFlip((bool)value, null);
                }
            }
        }

        //Blackout Bootloader
        public bool BlackoutBootloaderEnabled => Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IBlackoutBootloaderConfiguration).Count() > 0;

        /// <summary>
        /// Uses the same three-way rule as Flip: false with no capable device, the shared value
        /// when all agree, and null when they differ.
        /// </summary>
        public bool? BlackoutBootloader
        {
            get
            {
                if (Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IBlackoutBootloaderConfiguration).Count() == 0) return false;

                bool? blackoutBootloader = null;

                foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(o => (o is ZaldaNor.Models.Interfaces.Configurations.IBlackoutBootloaderConfiguration)).ToList())
                {
                    if (blackoutBootloader == null) blackoutBootloader = (o as ZaldaNor.Models.Interfaces.Configurations.IBlackoutBootloaderConfiguration).BlackoutBootloader;

                    if (blackoutBootloader != (o as ZaldaNor.Models.Interfaces.Configurations.IBlackoutBootloaderConfiguration).BlackoutBootloader)
                    {
                        blackoutBootloader = null;
                        break;
                    }
                }
                return blackoutBootloader;
            }

            set
            {
                // A null value is ignored; otherwise the value is applied to every device that
                // supports this setting.
                if (value == null) return;
                foreach (ZaldaNor.Models.Devices.VPDevice o in Link.Devices.Where(o => o is ZaldaNor.Models.Interfaces.Configurations.IBlackoutBootloaderConfiguration).ToList())
                {
                    (o as ZaldaNor.Models.Interfaces.Configurations.IBlackoutBootloaderConfiguration).SetBlackoutBootloader((bool)value, null);
                }
            }
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public ZaldaNor.Models.DeviceLink Link { get; private set; }
        #endregion

        /// <summary>
        /// Subscribes first and then builds the three option lists, so the shared values can be
        /// read right after construction.
        /// </summary>
        public LinkViewModel(ZaldaNor.Models.DeviceLink l)
        {
            Link = l;
            Link.LinkInfoUpdated += Link_LinkInfoUpdated;
            UpdateModes();
            UpdateFrequency();
            UpdateColorCalibration();
        }

        /// <summary>
        /// Rebuilds the three option lists, which also raise their own values. Flip and
        /// BlackoutBootloader have no cached list, so they are raised directly. The editable flags,
        /// LinkIndex and DevicesInLink are not raised here.
        /// </summary>
        private void Link_LinkInfoUpdated()
        {
            UpdateModes();
            UpdateFrequency();
            UpdateColorCalibration();
            NotifyPropertyChanged("Flip");
            NotifyPropertyChanged("BlackoutBootloader");
        }

        /// <summary>
        /// Only removes the event handler; without this call the link's event keeps a reference to
        /// this instance and keeps sending it updates.
        /// </summary>
        public void Dispose()
        {
            Link.LinkInfoUpdated -= Link_LinkInfoUpdated;
        }
    }
}
