/*
 * Presents one VPDevice as a bindable row: read-only properties derive status, indexes, names and
 * firmware text from the device, and setters validate user input before handing it to the device's
 * configuration interfaces. Each capability is found by testing the device against an interface,
 * so one class serves every device type and shows null, false or an empty string for what a device
 * lacks. The constructor subscribes to the device's change events and to the shared device list,
 * and each handler raises change notifications for the properties it affects. Dispose must later
 * remove those same handlers.
 */
using Infragistics.Windows.Editors;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ZaldaNor.Models.Sensor;
using ZaldaNor.Models.Interfaces.Configurations;
using System.Linq;
using System.Net;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Models.Devices;
using System.Net.Sockets;
using ZaldaNor.Models.Devices.Legacy;
using System.Net.NetworkInformation;
using ZaldaNor.Models.Devices.VPL;

namespace ObdaDex.ViewModels
{
    /// <summary>
    /// Optional features are detected with type tests against configuration interfaces rather than
    /// subclassing, so a new device type gains a feature here just by implementing the interface.
    /// </summary>
    class DeviceItemViewModel : BaseViewModel
    {
        public VPDevice Device { get; private set; }

        #region Read only properties

        /// <summary>
        /// Picks the Error or NoError image from this assembly's resources through a pack URI built
        /// from the executing assembly name; devices without error reporting always get NoError.
        /// </summary>
        public ImageSource StatusImage
        {
            get
            {
                if (Device is IErrorDeviceCommand)
                {
                    if ((Device as IErrorDeviceCommand).Errors.Count > 0)
                        return new ImageSourceConverter().ConvertFromString("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/Error.png") as ImageSource;
                    else
                        return new ImageSourceConverter().ConvertFromString("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/NoError.png") as ImageSource;
                }
                else
                    return new ImageSourceConverter().ConvertFromString("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/NoError.png") as ImageSource;
            }
        }
        public int ErrorCount
        {
            get
            {
                if (Device is IErrorDeviceCommand)
                    return (Device as IErrorDeviceCommand).Errors.Count;
                return 0;
            }
        }
        /// <summary>
        /// Joins errors as numbered lines, with a newline between entries and none after the last;
        /// two errors named A and B give "1: A\n2: B". Zero errors gives null, so no tooltip is
        /// shown.
        /// </summary>
        public string ErrorTooltip
        {
            get
            {
                if (ErrorCount == 0) return null;
                string build = "";
                int i = 0;
                foreach (var o in (Device as IErrorDeviceCommand).Errors)
                {
                    i++;
                    if (i == (Device as IErrorDeviceCommand).Errors.Count) build += i + ": " + o.Name;
                    else build += i + ": " + o.Name + "\n";
                }
                return build;
            }
        }
        /// <summary>
        /// Hidden rather than Collapsed keeps the indicator's layout space when there are no
        /// errors.
        /// </summary>
        public Visibility ErrorVisibility
        {
            get
            {
                return ErrorCount > 0 ? Visibility.Visible : Visibility.Hidden;
            }
        }
        /// <summary>
        /// Turns the zero-based position from the shared device list into a one-based number for
        /// display, so 0 becomes 1; a device not in the list stays null.
        /// </summary>
        public int? LinkIndex
        {
            get
            {
                int? i = ZaldaNor.VPClient.Devices.IndexOfList(Device);
                return i == null ? null : new int?(i.Value + 1);
            }
        }
        /// <summary>
        /// Same zero-to-one-based conversion as LinkIndex, applied to the chain position.
        /// </summary>
        public int? ChainIndex
        {
            get
            {
                int? i = ZaldaNor.VPClient.Devices.ChainIndex(Device);
                return i == null ? null : new int?(i.Value + 1);
            }
        }
        /// <summary>
        /// The first matching type test wins, and anything unmatched falls back to "VP Device".
        /// </summary>
        public string ProductType
        {
            get
            {
                if (Device is VPL305) return "VPL305";
                if (Device is VPL610) return "VPL610";
                if (Device is VPL1220) return "VPL1220";
                if (Device is VPManagedPowerDataJoiner) return "Power Manager";
                if (Device is LegacyBootloaderDevice || Device is LegacyBootloaderV4Device) return "Bootloader";
                return "VP Device";
            }
        }
        /// <summary>
        /// Prefers the long name when the device supports it and trims trailing spaces for display.
        /// Setting has no effect on devices without a long name.
        /// </summary>
        public string Name
        {
            get
            {
                if (Device is ILongNameConfiguration)
                {
                    return (Device as ILongNameConfiguration).LongName.TrimEnd(' ');
                }
                return Device.Name.TrimEnd(' ');
            }
            set
            {
                if (Device is ILongNameConfiguration)
                {
                    (Device as ILongNameConfiguration).SetLongName(value);
                }
            }
        }
        /// <summary>
        /// Reading shows a pending ModifiedIP when one exists, otherwise the device's current IP.
        /// Setting never changes the device's IP directly; it only records or clears the pending
        /// value.
        /// </summary>
        public string IpAddress
        {
            get
            {
                if (Device.ModifiedIP != null)
                    return Device.ModifiedIP.ToString();
                else
                    return Device.IP.ToString();
            }
            set
            {                
                string oldIp = Device.IP.ToString();
                // Both the first part and the full split are taken before validation, so these
                // reads run even for input that is refused below.
                var firstOctet = value.Split('.')[0];
                var octets = value.Split('.');

                // Anything but four dot-separated numbers is refused before the part checks below.
                if (octets.Length != 4 || !IPAddress.TryParse(value, out _))
                {
                    MessageBox.Show("Invalid IP address", "Invalid IP address format error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // A first part of 127 is refused as a loopback network identifier.
                if (firstOctet.Equals("127"))
                {
                    MessageBox.Show("Invalid IP address", "Invalid network identifier error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                if (octets[1].Equals("255") && octets[2].Equals("255") && octets[3].Equals("255") || octets[1].ToCharArray().ToList().All(i => i.Equals('0')) && octets[2].ToCharArray().ToList().All(i => i.Equals('0')) && octets[3].ToCharArray().ToList().All(i => i.Equals('0')))
                {
                    MessageBox.Show("Invalid IP address", "Invalid host identifier error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                } else if (ZaldaNor.VPClient.NetworkDevice.Equals(value))
                {
                    MessageBox.Show("Please consult a capable operator before configuring IP address any further", "Same IP address as network adapter error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // The comparison is on strings against the device's current IP. A different value
                // becomes a pending ModifiedIP; entering the current IP again clears any pending
                // change. Both branches notify so the text and red background refresh together.
                if (!value.Equals(oldIp))
                {
                    Device.ModifiedIP = IPAddress.Parse(value);
                    NotifyPropertyChanged("IPAddressBackgroundColor");
                    NotifyPropertyChanged("IpAddress");
                }
                else if (value.Equals(oldIp))
                {
                    Device.ModifiedIP = null;
                    NotifyPropertyChanged("IPAddressBackgroundColor");
                    NotifyPropertyChanged("IpAddress");
                }
            }
        }
        /// <summary>
        /// Red marks a pending IP change that differs from the device's current address.
        /// </summary>
        public Brush IPAddressBackgroundColor
        {
            get
            {
                return Device.ModifiedIP != null ? Brushes.Red : Brushes.Transparent;
            }
        }
        /// <summary>
        /// Legacy devices are checked first and read Mac; others read CurrentMacAddress. Six
        /// address bytes are formatted as two-digit uppercase hex joined by colons, for example
        /// "0A:1B:2C:3D:4E:5F". Devices with neither give an empty string.
        /// </summary>
        public string MacAddress
        {
            get
            {
                if (Device is LegacyDevice)
                {
                    PhysicalAddress mac = (Device as LegacyDevice).Mac;
                    return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", mac.GetAddressBytes()[0], mac.GetAddressBytes()[1], mac.GetAddressBytes()[2], mac.GetAddressBytes()[3], mac.GetAddressBytes()[4], mac.GetAddressBytes()[5]);
                }
                else if (Device is IMacAddressConfiguration)
                {
                    PhysicalAddress mac = (Device as IMacAddressConfiguration).CurrentMacAddress;
                    return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", mac.GetAddressBytes()[0], mac.GetAddressBytes()[1], mac.GetAddressBytes()[2], mac.GetAddressBytes()[3], mac.GetAddressBytes()[4], mac.GetAddressBytes()[5]);
                }
                else return "";
            }
        }
        /// <summary>
        /// True exactly when the device supports universe configuration, since the getter returns
        /// null otherwise.
        /// </summary>
        public bool DmxUniverseEditable => DmxUniverse != null;
        public int? DmxUniverse
        {
            get
            {
                if (Device is IDmxUniverseConfiguration) return (Device as IDmxUniverseConfiguration).DmxUniverse.Value;
                return null;
            }
            // Null input and unsupported devices are ignored. Other values are clamped to 0..65535
            // so the ushort cast cannot wrap; 70000 is sent as 65535. The callback's false result
            // is reported as a popup.
            set
            {
                if (!(Device is IDmxUniverseConfiguration)) return;
                if (value == null) return;
                if (value.Value < 0) value = 0;
                if (value.Value > 65535) value = 65535;
                (Device as IDmxUniverseConfiguration).SetDmxUniverse((ushort)value, o =>
                {
                    if (!o)
                        App.ShowPopup("Error", "Failed to set universe. Please check network connection");
                });
            }
        }

        private bool _dmxAddressEditable = true;
        /// <summary>
        /// Follows DmxAddress, which is null only when the device lacks address configuration.
        /// </summary>
        public bool DmxAddressEditable
        {
            get
            {
                return this.DmxAddress != null;
            }
        }
        /// <summary>
        /// The device stores a zero-based address and this property shows it one-based, so a stored
        /// 0 reads as 1.
        /// </summary>
        public int? DmxAddress
        {
            get
            {
                if (Device is IDmxAddressConfiguration) return (Device as IDmxAddressConfiguration).DmxAddress.Value + 1;
                return null;
            }
            // Input is clamped to 1..512, then one is subtracted before sending. Entering 600
            // sends 511, and entering 0 sends 0. A false callback result shows a popup.
            set
            {
                if (value == null) return;
                if (!(Device is IDmxAddressConfiguration)) return;
                if (value.Value < 1) value = 1;
                if (value.Value > 512) value = 512;
                (Device as IDmxAddressConfiguration).SetDmxAddress((ushort)(value - 1), o =>
                {
                    if (!o)
                        App.ShowPopup("Error", "Failed to set address. Please check network connection");
                });
            }
        }
        public string Serial
        {
            get { return Device.SerialNumber; }
        }
        /// <summary>
        /// Builds a new index and name list from the device's mode configurations on each read;
        /// null when modes are unsupported.
        /// </summary>
        public ComboBoxDataItem[] AvailableModes
        {
            get
            {
                if (Device is IModeConfiguration)
                {
                    List<ComboBoxDataItem> items = new List<ComboBoxDataItem>();
                    foreach (var o in (Device as IModeConfiguration).AvailableModeConfigurations)
                        items.Add(new ComboBoxDataItem(o.Index, o.Name));
                    return items.ToArray();
                }
                return null;
            }
        }
        public bool ModeEditable => Mode != null;
        /// <summary>
        /// The setter needs a value matching an index in AvailableModeConfigurations, because First
        /// throws when nothing matches. The notification is raised even for unsupported devices.
        /// </summary>
        public int? Mode
        {
            get
            {
                if (Device is IModeConfiguration) return (Device as IModeConfiguration).CurrentMode.Index;
                return null;
            }
            set
            {
                if (Device is IModeConfiguration)
                    (Device as IModeConfiguration).SetMode((Device as IModeConfiguration).AvailableModeConfigurations.Where(o => o.Index == value).First());
                NotifyPropertyChanged("Mode");
            }
        }
        /// <summary>
        /// Built the same way as AvailableModes, from the frequency configurations.
        /// </summary>
        public ComboBoxDataItem[] AvailableFrequencies
        {
            get
            {
                if (Device is IFrequencyConfiguration)
                {
                    List<ComboBoxDataItem> items = new List<ComboBoxDataItem>();
                    foreach (var o in (Device as IFrequencyConfiguration).AvailableFrequencyConfigurations)
                        items.Add(new ComboBoxDataItem(o.Index, o.Name));
                    return items.ToArray();
                }
                return null;
            }
        }
        public bool FrequencyEditable => Frequency != null;
        /// <summary>
        /// Same rules as Mode: the value must match an available frequency index, or First throws.
        /// </summary>
        public int? Frequency
        {
            get
            {
                if (Device is IFrequencyConfiguration) return (Device as IFrequencyConfiguration).CurrentFrequency.Index;
                return null;
            }
            set
            {
                if (Device is IFrequencyConfiguration)
                    (Device as IFrequencyConfiguration).SetFrequency((Device as IFrequencyConfiguration).AvailableFrequencyConfigurations.Where(o => o.Index == value).First());
                NotifyPropertyChanged("Frequency");
            }
        }
        /// <summary>
        /// Built the same way as AvailableModes, from the colour calibration configurations.
        /// </summary>
        public ComboBoxDataItem[] AvailableColorCalibrations
        {
            get
            {
                if (Device is IColorCalibrationModeConfiguration)
                {
                    List<ComboBoxDataItem> items = new List<ComboBoxDataItem>();
                    foreach (var o in (Device as IColorCalibrationModeConfiguration).AvailableColorCalibrationConfigurations)
                        items.Add(new ComboBoxDataItem(o.Index, o.Name));
                    return items.ToArray();
                }
                return null;
            }
        }
        public bool ColorCalibrationEditable => ColorCalibration != null;
        /// <summary>
        /// Same rules as Mode: the value must match an available calibration index, or First
        /// throws.
        /// </summary>
        public int? ColorCalibration
        {
            get
            {
                if (Device is IColorCalibrationModeConfiguration) return (Device as IColorCalibrationModeConfiguration).CurrentColorCalibrationMode.Index;
                return null;
            }
            set
            {
                if (Device is IColorCalibrationModeConfiguration)
                    (Device as IColorCalibrationModeConfiguration).SetColorCalibrationMode((Device as IColorCalibrationModeConfiguration).AvailableColorCalibrationConfigurations.Where(o => o.Index == value).First());
                NotifyPropertyChanged("ColorCalibration");
            }
        }
        /// <summary>
        /// Devices without flip support read false and ignore writes, but the setter still
        /// notifies.
        /// </summary>
        public bool Flip
        {
            get
            {
                if (Device is IFlipConfiguration) return (Device as IFlipConfiguration).Flip.Value;
                return false;
            }
            set
            {
                if (Device is IFlipConfiguration) (Device as IFlipConfiguration).SetFlip(value);
                NotifyPropertyChanged("Flip");
            }
        }
        /// <summary>
        /// Same pattern as Flip, applied to the bootloader blackout setting.
        /// </summary>
        public bool BlackoutBootloader
        {
            get
            {
                if (Device is IBlackoutBootloaderConfiguration) return (Device as IBlackoutBootloaderConfiguration).BlackoutBootloader.Value;
                return false;
            }
            set
            {
                if (Device is IBlackoutBootloaderConfiguration) (Device as IBlackoutBootloaderConfiguration).SetBlackoutBootloader(value);
                NotifyPropertyChanged("BlackoutBootloader");
            }
        }
        /// <summary>
        /// Each read creates a new collection with new sensor view models, so a binding that reads
        /// again gets separate instances.
        /// </summary>
        public ObservableCollection<DeviceSensorViewModel> Sensors
        {
            get
            {
                ObservableCollection<DeviceSensorViewModel> ret = new ObservableCollection<DeviceSensorViewModel>();
                foreach (var o in Device.Sensors)
                    ret.Add(new DeviceSensorViewModel(o));
                return ret;
            }
        }
        /// <summary>
        /// Keeps only major.minor and drops anything after a colon: "2.15.3:ab" gives "2.15", and
        /// "2.1:7" gives "2.1". A version with no dot is shown whole. Bootloader mode adds a
        /// "Bootloader " prefix.
        /// </summary>
        public string CurrentFirmware
        {
            get
            {
                string ret = "";
                if (Device.IsInBootloader) ret += "Bootloader ";
                string[] versions = Device.FirmwareVersion.Split('.');
                if (versions.Count() > 1) ret += (versions[0] + "." + versions[1]).Split(':')[0];
                else ret += Device.FirmwareVersion;
                return ret;
            }
        }
        public bool IsWorking => false;
        #endregion

        /// <summary>
        /// Subscribes only to the events of interfaces the device implements, plus TypeInfoUpdated
        /// and the shared list's LinkedListUpdated. The device and the list keep references to this
        /// object through these handlers until Dispose removes them.
        /// </summary>
        public DeviceItemViewModel(VPDevice dev)
        {
            Device = dev;
            if (Device is IModeConfiguration)
                (Device as IModeConfiguration).CurrentModeUpdated += DeviceItemViewModel_CurrentModeUpdated;
            if (Device is IFrequencyConfiguration)
                (Device as IFrequencyConfiguration).CurrentFrequencyUpdated += DeviceItemViewModel_CurrentFrequencyUpdated;
            if (Device is IFlipConfiguration)
                (Device as IFlipConfiguration).FlipUpdated += DeviceItemViewModel_FlipUpdated;
            if (Device is IBlackoutBootloaderConfiguration)
                (Device as IBlackoutBootloaderConfiguration).BlackoutBootloaderUpdated += DeviceItemViewModel_BlackoutBootloaderUpdated;
            if (Device is IColorCalibrationModeConfiguration)
                (Device as IColorCalibrationModeConfiguration).CurrentColorCalibrationModeUpdated += DeviceItemViewModel_CurrentColorCalibrationModeUpdated;
            if (Device is IDmxUniverseConfiguration)
                (Device as IDmxUniverseConfiguration).DmxUniverseUpdated += DeviceItemViewModel_DmxUniverseUpdated;
            if (Device is IDmxAddressConfiguration)
                (Device as IDmxAddressConfiguration).DmxAddressUpdated += DeviceItemViewModel_DmxAddressUpdated;
            if (Device is IIpAddresConfiguration)
                (Device as IIpAddresConfiguration).ConfiguredIpUpdated += DeviceItemViewModel_ConfiguredIpUpdated;
            if (Device is IErrorDeviceCommand)
                (Device as IErrorDeviceCommand).ErrorsUpdated += DeviceItemViewModel_ErrorsUpdated;
            Device.TypeInfoUpdated += Device_TypeInfoUpdated;
            ZaldaNor.VPClient.Devices.LinkedListUpdated += Devices_LinkedListUpdated;
        }

        /// <summary>
        /// Mirrors the constructor's subscriptions one for one. Any handler added there must also
        /// be removed here, or the object stays referenced by the device and by the shared list.
        /// </summary>
        public void Dispose()
        {

            if (Device is IModeConfiguration)
                (Device as IModeConfiguration).CurrentModeUpdated -= DeviceItemViewModel_CurrentModeUpdated;
            if (Device is IFrequencyConfiguration)
                (Device as IFrequencyConfiguration).CurrentFrequencyUpdated -= DeviceItemViewModel_CurrentFrequencyUpdated;
            if (Device is IFlipConfiguration)
                (Device as IFlipConfiguration).FlipUpdated -= DeviceItemViewModel_FlipUpdated;
            if (Device is IBlackoutBootloaderConfiguration)
                (Device as IBlackoutBootloaderConfiguration).BlackoutBootloaderUpdated -= DeviceItemViewModel_BlackoutBootloaderUpdated;
            if (Device is IColorCalibrationModeConfiguration)
                (Device as IColorCalibrationModeConfiguration).CurrentColorCalibrationModeUpdated -= DeviceItemViewModel_CurrentColorCalibrationModeUpdated;
            if (Device is IDmxUniverseConfiguration)
                (Device as IDmxUniverseConfiguration).DmxUniverseUpdated -= DeviceItemViewModel_DmxUniverseUpdated;
            if (Device is IDmxAddressConfiguration)
                (Device as IDmxAddressConfiguration).DmxAddressUpdated -= DeviceItemViewModel_DmxAddressUpdated;
            if (Device is IIpAddresConfiguration)
                (Device as IIpAddresConfiguration).ConfiguredIpUpdated -= DeviceItemViewModel_ConfiguredIpUpdated;
            if (Device is IErrorDeviceCommand)
                (Device as IErrorDeviceCommand).ErrorsUpdated -= DeviceItemViewModel_ErrorsUpdated;
            Device.TypeInfoUpdated -= Device_TypeInfoUpdated;
            ZaldaNor.VPClient.Devices.LinkedListUpdated -= Devices_LinkedListUpdated;
        }

        /// <summary>
        /// A type info change can alter the firmware text, so only CurrentFirmware is refreshed.
        /// </summary>
        private void Device_TypeInfoUpdated()
        {
            NotifyPropertyChanged("CurrentFirmware");
        }

        /// <summary>
        /// The notified names are plain strings and must match the property names exactly, or
        /// bindings will not refresh.
        /// </summary>
        private void DeviceItemViewModel_DmxAddressUpdated()
        {
            NotifyPropertyChanged("DmxAddress");
        }

        private void DeviceItemViewModel_DmxUniverseUpdated()
        {
            NotifyPropertyChanged("DmxUniverse");
        }

        private void DeviceItemViewModel_CurrentColorCalibrationModeUpdated()
        {
            NotifyPropertyChanged("ColorCalibration");
        }

        private void DeviceItemViewModel_BlackoutBootloaderUpdated()
        {
            NotifyPropertyChanged("BlackoutBootloader");
        }

        private void DeviceItemViewModel_FlipUpdated()
        {
            NotifyPropertyChanged("Flip");
        }

        /// <summary>
        /// A change in the shared list can shift this device's position, so both indexes are
        /// recomputed.
        /// </summary>
        private void Devices_LinkedListUpdated()
        {
            NotifyPropertyChanged("LinkIndex");
            NotifyPropertyChanged("ChainIndex");
        }

        private void DeviceItemViewModel_CurrentFrequencyUpdated()
        {
            NotifyPropertyChanged("Frequency");
        }

        private void DeviceItemViewModel_CurrentModeUpdated()
        {
            NotifyPropertyChanged("Mode");
        }

        /// <summary>
        /// Refreshes the shown IP and its background together, because both depend on ModifiedIP
        /// and the device's IP.
        /// </summary>
        private void DeviceItemViewModel_ConfiguredIpUpdated()
        {
            NotifyPropertyChanged("IpAddress");
            NotifyPropertyChanged("IPAddressBackgroundColor");
        }

        /// <summary>
        /// All four error-derived properties read from the same error list, so they are refreshed
        /// together.
        /// </summary>
        private void DeviceItemViewModel_ErrorsUpdated()
        {
            NotifyPropertyChanged("StatusImage");
            NotifyPropertyChanged("ErrorCount");
            NotifyPropertyChanged("ErrorTooltip");
            NotifyPropertyChanged("ErrorVisibility");
        }
    }
}
