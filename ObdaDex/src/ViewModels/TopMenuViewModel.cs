/*
 * Presents the selected devices' shared settings to the top menu and writes changes back to them,
 * and runs the menu's device-wide actions. Static App events drive most refreshes: a selection
 * change rebuilds the name lists for modes, frequencies, color calibrations and merge methods from
 * every selected device that supports each one. Each "current" getter reports a value only when
 * all those devices agree, and its setter pushes the chosen name to each device that offers it.
 * The commands open popups, take snapshots, export CSV, reset devices, start bootloaders, change
 * IPs, switch mains relays and restore factory defaults, and several end with a delayed Rescan
 * that clears the device list. The three color bytes feed both the Art-Net broadcast controller
 * and the override pixel data on devices, and App.SelectedDevices, App.DeviceBeingEdited and
 * VPClient.Devices decide which devices show the override.
 */
using Net = System.Net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Castle.Core.Internal;
using Microsoft.Win32;
using ObdaDex.Commands;
using ObdaDex.Controllers;
using ObdaDex.Views;
using ObdaDex.Views.FirmwareUpdate;
using ObdaDex.Views.Patch;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using ZaldaNor;
using ZaldaNor.Helpers;
using ZaldaNor.Models;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Devices.VPL;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Models.Interfaces.Configurations;
using ZaldaNor.Packages.Response.GetConfigurationInfoResponses;
using WPFCustomMessageBox;

namespace ObdaDex.ViewModels
{
    /// <summary>
    /// Holds no device state of its own apart from the cached name lists, the override flag and the
    /// color bytes; everything else is read live from App and VPClient each time a binding asks.
    /// </summary>
    internal class TopMenuViewModel : BaseViewModel
    {
        #region Variables
        /// <summary>
        /// Name caches rebuilt by the matching Update method on each selection change; they stay
        /// null until the first one, and while they are null or empty the matching Current getter
        /// returns null.
        /// </summary>
        private ObservableCollection<string> _availableModes;
        private ObservableCollection<string> _availableFrequencies;
        private ObservableCollection<string> _availableColorCalibrations;
        private ObservableCollection<string> _availableMergeMethods;
        /// <summary>
        /// Backing flag for OverridePixelDataEnabled; Rescan resets it to false.
        /// </summary>
        private bool _overridePixelDataEnabled;
        /// <summary>
        /// The last color the user set, 0 to 255 per channel; each setter also copies it into
        /// App.ArtnetBroadcastController and scales it onto the devices' override pixel data.
        /// </summary>
        private byte _colorRed;
        private byte _colorGreen;
        private byte _colorBlue;

        #endregion
        /// <summary>
        /// Nothing fills the name lists here, so they stay null until App raises
        /// SelectedObjectsUpdated.
        /// </summary>
        public TopMenuViewModel()
        {
            App.SelectedObjectsUpdated += App_SelectedObjectsUpdated;
            App.DeviceBeingEditedUpdated += App_DeviceBeingEditedUpdated;
            App.FactoryDefaultEnabledUpdated += App_FactoryDefaultEnabledUpdated;
            VPClient.Devices.ListUpdated += Devices_ListUpdated;
        }

        /// <summary>
        /// Runs when the device list changes; removing the handler before adding it keeps exactly
        /// one IPAddressUpdated subscription per device, even when the same devices are seen again
        /// on a later update.
        /// </summary>
        private void Devices_ListUpdated()
        {
            if (VPClient.Devices.Count()>0)
            {
                foreach (VPDevice dev in VPClient.Devices)
                {
                    // -= on a device that was never subscribed is a no-op, so new devices get
                    // their first subscription here without special handling.
                    dev.IPAddressUpdated -= Dev_IPAddressUpdated;
                    dev.IPAddressUpdated += Dev_IPAddressUpdated;
                }
            }
            else
            {
                // With no devices there are no IPAddressUpdated events left to raise this, so the
                // button state is refreshed directly.
                NotifyPropertyChanged("IPButtonEnabled");
            }
        }

        /// <summary>
        /// A device's pending IP changed, so whether any fetched device has a pending IP may have
        /// changed too.
        /// </summary>
        private void Dev_IPAddressUpdated()
        {
            NotifyPropertyChanged("IPButtonEnabled");
        }


        /// <summary>
        /// When a device enters or leaves edit mode, the override targets are recomputed so only
        /// the edited device, or else the selection, shows the override color.
        /// </summary>
        private void App_DeviceBeingEditedUpdated(VPDevice obj)
        {
            UpdateOverridePixelEnabled();
        }

        private void App_FactoryDefaultEnabledUpdated()
        {
            NotifyPropertyChanged(nameof(FactoryDefaultVisibility));
        }

        #region ObservableCollections
        public ObservableCollection<string> AvailableModes
        {
            get
            {
                return _availableModes;
            }
        }
        /// <summary>
        /// Getter returns the mode name shared by every selected mode-capable device, or null when
        /// they differ, so a mixed selection shows no value: modes "A","A" give "A", while "A","B"
        /// give null at the second device.
        /// </summary>
        public string CurrentMode
        {
            get
            {
                if (_availableModes != null && _availableModes.Count > 0)
                {
                    string result = null;
                    bool same = true;
                    foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IModeConfiguration))
                    {
                        if (result == null)
                        {
                            result = (dev as IModeConfiguration).CurrentMode.Name;
                        }
                        // On the first device this compares the name with itself, so only later
                        // devices can clear same.
                        if (!result.Equals((dev as IModeConfiguration).CurrentMode.Name))
                        {
                            same = false;
                            break;
                        }
                    }
                    if (same)
                        return result;
                }
                return null;
            }
            // Each selected device looks up the value by name among its own modes; a device that
            // lacks that name is left on its current mode, and a null value matches nothing.
            set
            {
                foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IModeConfiguration))
                {
                    var configsToSet = (dev as IModeConfiguration).AvailableModeConfigurations.Where(o => o.Name.Equals(value));
                    // When a device lists the same name twice, the first entry is applied.
                    if (configsToSet.Count() > 0)
                        (dev as IModeConfiguration).SetMode(configsToSet.First());
                }
            }
        }
        /// <summary>
        /// Builds the union of all selected devices' mode names in first-seen order; Contains drops
        /// repeats, so devices offering "A","B" and "B","C" give "A","B","C".
        /// </summary>
        void UpdateModes()
        {
            if (App.SelectedDevices == null) return;
            var updatedAvailableModes = new System.Collections.ObjectModel.ObservableCollection<string>();
            foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IModeConfiguration))
            {
                foreach (ModeConfiguration mode in (dev as IModeConfiguration).AvailableModeConfigurations)
                {
                    if (!updatedAvailableModes.Contains(mode.Name))
                        updatedAvailableModes.Add(mode.Name);
                }
            }
            // A new collection replaces the old one instead of being edited in place, and the list
            // is announced before CurrentMode so the binding has the new names when it re-reads
            // the selected value.
            _availableModes = updatedAvailableModes;
            NotifyPropertyChanged(nameof(AvailableModes));
            NotifyPropertyChanged(nameof(CurrentMode));
        }
        public ObservableCollection<string> AvailableFrequencies
        {
            get
            {
                return _availableFrequencies;
            }
        }
        /// <summary>
        /// Same agreement rule as CurrentMode, applied to frequency names: all equal gives the
        /// name, any mismatch gives null.
        /// </summary>
        public string CurrentFrequency
        {
            get
            {
                if (_availableFrequencies != null && _availableFrequencies.Count > 0)
                {
                    string result = null;
                    bool same = true;
                    foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IFrequencyConfiguration))
                    {
                        if (result == null)
                        {
                            result = (dev as IFrequencyConfiguration).CurrentFrequency.Name;
                        }
                        if (!result.Equals((dev as IFrequencyConfiguration).CurrentFrequency.Name))
                        {
                            same = false;
                            break;
                        }
                    }
                    if (same)
                        return result;
                }
                return null;
            }
            // A device without a frequency of that name keeps its present frequency; the others
            // switch to the first match.
            set
            {
                foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IFrequencyConfiguration))
                {
                    var configsToSet = (dev as IFrequencyConfiguration).AvailableFrequencyConfigurations.Where(o => o.Name.Equals(value));
                    if (configsToSet.Count() > 0)
                        (dev as IFrequencyConfiguration).SetFrequency(configsToSet.First());
                }
            }
        }
        /// <summary>
        /// Union of frequency names across the selected frequency-capable devices, in first-seen
        /// order without repeats.
        /// </summary>
        void UpdateFrequencies()
        {
            if (App.SelectedDevices == null) return;
            var updatedAvailableFrequencies = new System.Collections.ObjectModel.ObservableCollection<string>();
            foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IFrequencyConfiguration))
            {
                foreach (FrequencyConfiguration freq in (dev as IFrequencyConfiguration).AvailableFrequencyConfigurations)
                {
                    if (!updatedAvailableFrequencies.Contains(freq.Name))
                        updatedAvailableFrequencies.Add(freq.Name);
                }
            }
            _availableFrequencies = updatedAvailableFrequencies;
            NotifyPropertyChanged(nameof(AvailableFrequencies));
            NotifyPropertyChanged(nameof(CurrentFrequency));
        }
        public ObservableCollection<string> AvailableColorCalibrations
        {
            get
            {
                return _availableColorCalibrations;
            }
        }
        /// <summary>
        /// Same agreement rule again, for color calibration modes.
        /// </summary>
        public string CurrentColorCalibration
        {
            get
            {
                if (_availableColorCalibrations != null && _availableColorCalibrations.Count > 0)
                {
                    string result = null;
                    bool same = true;
                    foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IColorCalibrationModeConfiguration))
                    {
                        if (result == null)
                        {
                            result = (dev as IColorCalibrationModeConfiguration).CurrentColorCalibrationMode.Name;
                        }
                        if (!result.Equals((dev as IColorCalibrationModeConfiguration).CurrentColorCalibrationMode.Name))
                        {
                            same = false;
                            break;
                        }
                    }
                    if (same)
                        return result;
                }
                return null;
            }
            set
            {
                foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IColorCalibrationModeConfiguration))
                {
                    var configsToSet = (dev as IColorCalibrationModeConfiguration).AvailableColorCalibrationConfigurations.Where(o => o.Name.Equals(value));
                    if (configsToSet.Count() > 0)
                        (dev as IColorCalibrationModeConfiguration).SetColorCalibrationMode(configsToSet.First());
                }
            }
        }
        /// <summary>
        /// Union of color calibration names across the selected devices, rebuilt the same way as
        /// the mode list.
        /// </summary>
        void UpdateColorCalibrations()
        {
            if (App.SelectedDevices == null) return;
            var updatedAvailableColors = new System.Collections.ObjectModel.ObservableCollection<string>();
            foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IColorCalibrationModeConfiguration))
            {
                foreach (ColorCalibrationConfiguration color in (dev as IColorCalibrationModeConfiguration).AvailableColorCalibrationConfigurations)
                {
                    if (!updatedAvailableColors.Contains(color.Name))
                        updatedAvailableColors.Add(color.Name);
                }
            }
            _availableColorCalibrations = updatedAvailableColors;
            NotifyPropertyChanged(nameof(AvailableColorCalibrations));
            NotifyPropertyChanged(nameof(CurrentColorCalibration));
        }

        public ObservableCollection<string> AvailableMergeMethods
        {
            get
            {
                return _availableMergeMethods;
            }
        }
        /// <summary>
        /// Unlike the other Current getters, devices whose CurrentMergeMethod is null are skipped,
        /// so a selection with null and "X" reports "X", and a selection where every device has
        /// null reports null.
        /// </summary>
        public string CurrentMergeMethod
        {
            get
            {
                if (_availableMergeMethods != null && _availableMergeMethods.Count > 0)
                {
                    string result = null;
                    bool same = true;
                    foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IMergeMethodConfiguration))
                    {
                        if ((dev as IMergeMethodConfiguration).CurrentMergeMethod != null)
                        {
                            if (result == null)
                            {
                                result = (dev as IMergeMethodConfiguration).CurrentMergeMethod.Name;
                            }
                            if (!result.Equals((dev as IMergeMethodConfiguration).CurrentMergeMethod.Name))
                            {
                                same = false;
                                break;
                            }
                        }
                    }
                    if (same)
                        return result;
                }
                return null;
            }
            // The null checks let a cleared combo box and devices without a merge method list pass
            // through without a lookup.
            set
            {
                foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IMergeMethodConfiguration))
                {
                    if (value != null && (dev as IMergeMethodConfiguration).AvailableMergeMethodConfigurations != null)
                    {
                        var configsToSet = (dev as IMergeMethodConfiguration).AvailableMergeMethodConfigurations.Where(o => o.Name.Equals(value));
                        if (configsToSet.Count() > 0)
                            (dev as IMergeMethodConfiguration).SetMergeMethod(configsToSet.First());
                    }

                }
            }
        }
        /// <summary>
        /// Devices whose merge method list is null add nothing, so a selection made only of such
        /// devices yields an empty list and CurrentMergeMethod returns null.
        /// </summary>
        void UpdateMergeMethods()
        {
            if (App.SelectedDevices == null) return;
            var updatedMergeMethods = new System.Collections.ObjectModel.ObservableCollection<string>();
            foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IMergeMethodConfiguration))
            {
                if ((dev as IMergeMethodConfiguration).AvailableMergeMethodConfigurations != null)
                {
                    foreach (MergeMethodConfiguration mer in (dev as IMergeMethodConfiguration).AvailableMergeMethodConfigurations)
                    {
                        if (!updatedMergeMethods.Contains(mer.Name))
                            updatedMergeMethods.Add(mer.Name);
                    }
                }
            }
            _availableMergeMethods = updatedMergeMethods;
            NotifyPropertyChanged(nameof(AvailableMergeMethods));
            NotifyPropertyChanged(nameof(CurrentMergeMethod));
        }
        /// <summary>
        /// Three-state value for a check box: false with no selection, null if any selected device
        /// lacks flip support, otherwise the common flag or null when flags differ; true,true gives
        /// true, true,false gives null.
        /// </summary>
        public bool? Flip
        {
            get
            {
                if (App.SelectedDevices == null) return false;
                // The loop below casts every selected device, so this count check is what keeps
                // the casts from producing null; a selection that is empty but not null also ends
                // up returning null because the loop never runs.
                if (App.SelectedDevices.Count() != App.SelectedDevices.Where(o => o is IFlipConfiguration).Count())
                    return null;
                bool? result = null;
                foreach (VPDevice dev in App.SelectedDevices)
                {
                    if (result == null)
                    {
                        result = (dev as IFlipConfiguration).Flip;
                    }
                    bool? comparison = (dev as IFlipConfiguration).Flip;
                    if (comparison != result)
                    {
                        return null;
                    }
                }
                return result;
            }
            set
            {
                if (App.SelectedDevices == null) return;
                // A three-state check box can hand back null; that is ignored, so only a definite
                // true or false reaches the devices.
                if (value == null) return;
                foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IFlipConfiguration))
                {
                    (dev as IFlipConfiguration).SetFlip((bool)value);
                }
            }
        }
        /// <summary>
        /// Same three-state agreement rule as Flip, for the blackout bootloader flag.
        /// </summary>
        public bool? BlackoutBootloader
        {
            get
            {
                if (App.SelectedDevices == null) return false;
                if (App.SelectedDevices.Count() != App.SelectedDevices.Where(o => o is IBlackoutBootloaderConfiguration).Count())
                    return null;
                bool? result = null;
                foreach (VPDevice dev in App.SelectedDevices)
                {
                    if (result == null)
                    {
                        result = (dev as IBlackoutBootloaderConfiguration).BlackoutBootloader;
                    }
                    bool? comparison = (dev as IBlackoutBootloaderConfiguration).BlackoutBootloader;
                    if (comparison != result)
                    {
                        return null;
                    }
                }
                return result;
            }
            set
            {
                if (App.SelectedDevices == null) return;
                // Null is ignored; true or false is written to every selected device that supports
                // the setting.
                if (value == null) return;
                foreach (VPDevice dev in App.SelectedDevices.Where(o => o is IBlackoutBootloaderConfiguration))
                {
                    (dev as IBlackoutBootloaderConfiguration).SetBlackoutBootloader((bool)value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds every list and current value for the new selection, then re-targets the
        /// override pixel data at the newly selected devices.
        /// </summary>
        private void App_SelectedObjectsUpdated()
        {
            // The lists are rebuilt before their Current values are notified inside each Update
            // call, so every getter reads the fresh cache.
            UpdateModes();
            UpdateFrequencies();
            UpdateColorCalibrations();
            UpdateMergeMethods();
            NotifyPropertyChanged(nameof(Flip));
            NotifyPropertyChanged(nameof(BlackoutBootloader));
            NotifyPropertyChanged("OverridePixelData");
            UpdateOverridePixelEnabled();
            NotifyPropertyChanged(nameof(MainsRelayVisibiliy));
        }
        /// <summary>
        /// Each read of the property builds a new RelayCommand; holding Left Ctrl and C while the
        /// command runs opens the update view with true, otherwise with false.
        /// </summary>
        public ICommand UpdateFirmware
        {
            get
            {
                return new RelayCommand(o =>
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.C))
                    {
                        App.ShowPopup("Update Firmware", new UpdateFirmwareView(true));
                    }
                    else
                    {
                        App.ShowPopup("Update Firmware", new UpdateFirmwareView(false));
                    }
                },
                o => true);
            }
        }

        /// <summary>
        /// Available only while at least one device is selected.
        /// </summary>
        public ICommand OpenAutoAddress
        {
            get
            {
                return new RelayCommand(o =>
                {
                    App.ShowPopup("Auto Address", new ConfigureSelectedDevicesView());
                },
                o => App.SelectedDevices != null && App.SelectedDevices.Count() > 0);
            }
        }
        public ICommand OpenSetAllAddress
        {
            get
            {
                return new RelayCommand(o =>
                             {
                                 App.ShowPopup("Set All", new SetSameAddressAndUniverseView());
                             },
                o => App.SelectedDevices != null && App.SelectedDevices.Count() > 0);
            }
        }
        /// <summary>
        /// The CSV export is written first; if it fails the in-memory snapshot is left untouched
        /// and an error is shown, so the stored file and the snapshot are set together or not at
        /// all.
        /// </summary>
        public ICommand SetSnapshotCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    if (!ExportController.ExportToSnapShotCsv(VPClient.Devices.ToList()))
                    {
                        MessageBox.Show("Could not set snapshot", "Snapshot error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    SnapshotHandler.SetSnapshotFromDeviceList(VPClient.Devices);
                    // Raising these names makes the bindings fetch a new compare command and
                    // label, which now read SettingsController.SnapshotExists again.
                    NotifyPropertyChanged(nameof(CompareSnapshotCommand));
                    NotifyPropertyChanged(nameof(CompareSnapshotButtonContent));
                    MessageBox.Show("Snapshot is set", "Snapshot", MessageBoxButton.OK, MessageBoxImage.Information);
                },
                o => VPClient.Devices.Count() > 0);
            }
        }
        /// <summary>
        /// Enabled only once a snapshot exists; the number of differences goes to the console and
        /// nothing is shown in the window.
        /// </summary>
        public ICommand CompareSnapshotCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    System.Console.WriteLine("Number of differences: " + SnapshotHandler.CompareSnapshotToDeviceList(VPClient.Devices).ToString());
                },
                o => SettingsController.SnapshotExists);
            }
        }
        public string CompareSnapshotButtonContent
        {
            get
            {
                return SettingsController.SnapshotExists ? "Compare" : "Not set";
            }
        }
        /// <summary>
        /// Only selected devices that implement IResetDeviceCommand are reset; others are skipped
        /// without a message.
        /// </summary>
        public ICommand ResetSelectedUnitsCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    foreach (VPDevice dev in App.SelectedDevices)
                    {
                        if (dev is IResetDeviceCommand)
                        {
                            (dev as IResetDeviceCommand).Reset();
                        }
                    }
                },
                o => App.SelectedDevices!=null && App.SelectedDevices.Count()>0);
            }
        }

        /// <summary>
        /// Two passes: every selected VPLBase device is told to jump first, then every selected
        /// managed power data joiner, so all of the first kind get the command before any of the
        /// second.
        /// </summary>
        public ICommand JumpToBootloader
        {
            get
            {
                return new RelayCommand(o =>
                {
                    foreach (VPDevice dev in App.SelectedDevices)
                    {
                        if (dev is VPLBase)
                        {
                            (dev as VPLBase).JumpToBootLoader();
                        }
                    }
                    foreach (VPDevice dev in App.SelectedDevices)
                    {
                        if (dev is VPManagedPowerDataJoiner)
                        {
                            (dev as VPManagedPowerDataJoiner).JumpToBootLoader();
                        }
                    }
                },
                o => App.SelectedDevices != null && App.SelectedDevices.Count() > 0);
            }
        }

        /// <summary>
        /// Starts a fresh scan by dropping every known device; callers elsewhere in this class
        /// queue it after resets so the list fills again from the replies.
        /// </summary>
        public ICommand Rescan
        {
            get
            {
                return new RelayCommand(o =>
                {
                    // Each color setter calls UpdateOverridePixelData, which can switch the
                    // override on when broadcast is off; turning the override off afterwards means
                    // it ends disabled on every device.
                    ColorRed = 0;
                    ColorGreen = 0;
                    ColorBlue = 0;
                    OverridePixelDataEnabled = false;
                    VPClient.Devices.ErrorDevices.Clear();
                    Mouse.OverrideCursor = Cursors.Wait;
                    // The secondary port MAC caches are cleared while the devices can still be
                    // enumerated, before Clear empties the list.
                    foreach (VPDevice dev in VPClient.Devices)
                    {
                        if (dev is IMacsOnSecondaryPortCommand)
                            (dev as IMacsOnSecondaryPortCommand).ClearCache();
                    }
                    VPClient.Devices.Clear();
                },
                 o => true);
            }
        }

        /// <summary>
        /// Needs a non-empty selection; cancelling the save dialog ends the command without any
        /// message.
        /// </summary>
        public ICommand ExportCsvCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    if (App.SelectedDevices == null || App.SelectedDevices.Count()<1)
                    {
                        DialogPopup popup = new DialogPopup("No devices selected. Please select one or more devices to use export feature.");
                        App.ShowPopup("Error", popup);
                        return;
                    }
                    // Configure save file dialog box
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.Filter = "CSV file (*.csv)|*.csv";
                    // Show save file dialog box
                    bool? result = dlg.ShowDialog();
                    // Process save file dialog box results
                    if (result == true)
                    {
                        // The count message is shown only once the file is saved.
                        if (!ExportController.ExportToCsv(App.SelectedDevices.ToList(), dlg.FileName))
                        {
                            // Shown when ExportToCsv reports failure, such as when the target file
                            // is locked.
                            DialogPopup popup = new DialogPopup("Could not save file. Please make sure the selected file is not open in another program, and try again.");
                            App.ShowPopup("Error", popup);
                        }
                        else
                            MessageBox.Show(string.Format("{0} out of {1} devices exported", App.SelectedDevices.Count(), VPClient.Devices.Count()), "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                },
                o => true);
            }
        }

        /// <summary>
        /// Applies the pending IPs of fetched devices after checking bootloader versions, duplicate
        /// addresses and, if the first octet changes, asking the user; it then resets all devices
        /// and queues a rescan.
        /// </summary>
        public ICommand SetIPCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    // These Where queries are deferred, so each Count, Any or ToList below reads
                    // VPClient.Devices again at that moment, including the Any run later on the
                    // background thread.
                    var ModifiedOnlineDevices = VPClient.Devices.Where(d => d.IsConfigurationFetched == true && d.ModifiedIP != null);
                    var UnmodifiedOnlineDevices = VPClient.Devices.Where(d => d.IsConfigurationFetched == true && d.ModifiedIP == null);
                    // Nothing happens unless at least one fetched device has a pending IP.
                    if (VPClient.Devices == null || VPClient.Devices.Count() == 0 || ModifiedOnlineDevices.Count() == 0) return;
                    // Modified devices must report bootloader 4.10 or later; managed power data
                    // joiners are left out of this check.
                    byte major = 4;
                    byte minor = 10;
                    if (!CheckIfBootloaderVersionValid(ModifiedOnlineDevices.ToList().FindAll(d=> !(d is VPManagedPowerDataJoiner)), major, minor))
                    {
                        MessageBox.Show("Modified devices have bootloader version below " + major.ToString() + "." + minor.ToString(), "Bootloader version error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    List<Net.IPAddress> devicesIps = new List<Net.IPAddress>();
                    devicesIps.AddRange(ModifiedOnlineDevices.Select(d=> d.ModifiedIP).ToList());
                    devicesIps.AddRange(UnmodifiedOnlineDevices.Select(d => d.IP).ToList());
                    if (CheckDuplicateIP(devicesIps))
                    {
                        MessageBox.Show("Some IP addresses are duplicated", "Duplicate IP error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    MessageBoxResult result = MessageBoxResult.OK;
                    // Each device with a modified IP has its new first octet compared with its
                    // current one; with no change the result stays OK and the change proceeds
                    // without asking.
                    if(ModifiedOnlineDevices.Any(d=> !d.IP.ToString().Split('.')[0].Equals(d.ModifiedIP.ToString().Split('.')[0])))
                    {
                        result = MessageBox.Show("Changing IP range might make the devices unresponsive. Proceed?", "IP range warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    }
                    if(result== MessageBoxResult.OK)
                    {
                        Console.WriteLine("Setting new IPs");
                        // This loop covers every device with a pending IP, fetched or not, unlike
                        // the checks above, which only look at fetched devices.
                        foreach (VPDevice dev in VPClient.Devices.Where(d => d.ModifiedIP != null))
                        {
                            (dev as ISaveModifiedIPCommand).SetIpAddressTemp(dev.ModifiedIP);
                        }
                        VPClient.Devices.ResetAll();
                        // The rescan waits so the reset packets go out before the device list is
                        // cleared; the sleeps run off the UI thread, 200 ms for all units plus
                        // 2000 ms more when a managed power data joiner was changed, and the
                        // rescan is then queued on the dispatcher.
                        App.ActivateProgressBar(30);
                        Task.Run(() =>
                        {
                            Thread.Sleep(200);
                            // Reads the deferred query again from the background thread, against
                            // whatever the device list holds after the first sleep.
                            if (ModifiedOnlineDevices.Any(d => d is VPManagedPowerDataJoiner))
                            {
                                Thread.Sleep(2000);

                            }
                            // Rescan changes the cursor and bound properties, so it is posted back
                            // to the UI dispatcher instead of running on the pool thread.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => Rescan.Execute(this)));
                        });
                    }

                },
                o => VPClient.Devices.Count() > 0);

            }
        }

        /// <summary>
        /// Returns true as soon as any address occurs more than once, comparing with
        /// IPAddress.Equals; an empty list or one with all distinct addresses gives false.
        /// </summary>
        private bool CheckDuplicateIP(List<Net.IPAddress> IpAddresses)
        {
            foreach(var ip in IpAddresses)
            {
                if (IpAddresses.Where(i => i.Equals(ip)).Count() > 1)
                    return true;
            }  
            return false;
        }

        /// <summary>
        /// A single device without a reported bootloader version fails the whole list, while an
        /// empty list passes because Any is false and All is true.
        /// </summary>
        private bool CheckIfBootloaderVersionValid(List<VPDevice> devices, byte major, byte minor)
        {
            if (devices.Any(d => !(d as IGetBootloaderVersionCommand).BootloaderVersion.HasValue))
                return false;
            // Major and minor are checked as one version: 4.12 and 5.2 pass against 4.10, while
            // 4.9 and 3.12 fail.
            if (devices.All(d => ((d as IGetBootloaderVersionCommand).BootloaderVersion.Value.Item1 > major) ||
            ((d as IGetBootloaderVersionCommand).BootloaderVersion.Value.Item1 == major &&
            !((d as IGetBootloaderVersionCommand).BootloaderVersion.Value.Item2 < minor))))
                return true;
            return false;
        }
        /// <summary>
        /// True while any fetched device has a pending IP; it is refreshed through the device
        /// IPAddressUpdated events and when the device list empties.
        /// </summary>
        public bool IPButtonEnabled
        {
            get
            {
                return VPClient.Devices.Where(d => d.IsConfigurationFetched == true && d.ModifiedIP !=null).Count() > 0;
            }
        }
        /// <summary>
        /// The enable check only needs a non-null selection, so with no joiners selected the
        /// command runs and switches nothing.
        /// </summary>
        public ICommand MainsRelayOnCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    foreach(VPDevice dev in App.SelectedDevices.FindAll(d=> d is VPManagedPowerDataJoiner))
                    {
                        (dev as VPManagedPowerDataJoiner).SetMainsPowerRelay(true);
                    }
                },
                o => App.SelectedDevices != null);
            }
        }
        /// <summary>
        /// Same as the relay-on command, but sends false to every selected managed power data
        /// joiner.
        /// </summary>
        public ICommand MainsRelayOffCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    foreach (VPDevice dev in App.SelectedDevices.FindAll(d => d is VPManagedPowerDataJoiner))
                    {
                        (dev as VPManagedPowerDataJoiner).SetMainsPowerRelay(false);
                    }
                },
                o => App.SelectedDevices != null);
            }
        }

        /// <summary>
        /// Visible only when every selected device is a managed power data joiner; since All is
        /// true for an empty list, an empty non-null selection also shows the controls.
        /// </summary>
        public Visibility MainsRelayVisibiliy
        {
            get
            {
                if(App.SelectedDevices != null)
                {
                    if(App.SelectedDevices.All(d => d is VPManagedPowerDataJoiner))
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The custom box maps "All" to Yes and "Selected Devices" to No; Cancel or closing the box
        /// does nothing.
        /// </summary>
        public ICommand SetFactoryDefault
        {
            get
            {
                return new RelayCommand(o =>
                {
                   MessageBoxResult result = CustomMessageBox.ShowYesNoCancel("Choose to set factory default for all devices or only selected devices", "Set Factory Default", "All", "Selected Devices", "Cancel", MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        VPClient.Devices.SetFactoryDefaultAll();

                        Task.Run(() =>
                        {
                            // The same delay pattern as the IP change: 500 ms, plus 2000 ms when
                            // any power data joiner is present, off the UI thread before the
                            // rescan.
                            Thread.Sleep(500);
                            if (VPClient.Devices.Any(d => d is VPManagedPowerDataJoiner))
                            {
                                Thread.Sleep(2000);

                            }
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => Rescan.Execute(this)));
                        });
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        // With no selection the command stops before sending any reset or
                        // scheduling a rescan.
                        if (App.SelectedDevices == null || App.SelectedDevices.Count() == 0)
                            return;
                        // Every selected device is cast to ISetFactoryDefaultCommand and sent the
                        // reset before the delayed rescan is queued.
                        foreach (VPDevice dev in App.SelectedDevices)
                        {
                            (dev as ISetFactoryDefaultCommand).SetFactoryDefault();
                        }
                        Task.Run(() =>
                        {
                            Thread.Sleep(500);
                            // The selection is read again after the first wait, not when the
                            // command was clicked.
                            if (App.SelectedDevices.Any(d => d is VPManagedPowerDataJoiner))
                            {
                                Thread.Sleep(2000);

                            }
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => Rescan.Execute(this)));
                        });
                    }
                },
                o => true);
            }     
        }

        /// <summary>
        /// Re-read whenever App raises FactoryDefaultEnabledUpdated.
        /// </summary>
        public Visibility FactoryDefaultVisibility
        {
            get
            {
                if (App.FactoryDefaultEnabled)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Turning the override on routes it to the edited device or to the selection; turning it
        /// off clears the flag on every override-capable device, selected or not.
        /// </summary>
        public bool OverridePixelDataEnabled
        {
            get
            {
                
                return _overridePixelDataEnabled;
            }
            set
            {
                _overridePixelDataEnabled = value;
                NotifyPropertyChanged(nameof(OverridePixelDataEnabled));
                if (value)
                {
                    UpdateOverridePixelEnabled();
                }
                else
                {
                    VPClient.Devices.Where(o => o is IOverridePixelDataCommand).ToList().ForEach(o => (o as IOverridePixelDataCommand).IsOverridePixelDataEnabled = false);
                }
            }
        }
        /// <summary>
        /// The broadcast controller gets the byte before the field and the devices, so both outputs
        /// follow one slider move; ColorGreen and ColorBlue work the same way.
        /// </summary>
        public byte ColorRed
        {
            get
            {
                return _colorRed;
            }
            set
            {
                App.ArtnetBroadcastController.Red = value;
                _colorRed = value;
                NotifyPropertyChanged(nameof(ColorRed));
                UpdateOverridePixelData();
            }
        }
        public byte ColorGreen
        {
            get
            {
                return _colorGreen;
            }
            set
            {
                App.ArtnetBroadcastController.Green = value;
                _colorGreen = value;
                NotifyPropertyChanged(nameof(ColorGreen));
                UpdateOverridePixelData();
            }
        }
        public byte ColorBlue
        {
            get
            {
                return _colorBlue;
            }
            set
            {
                App.ArtnetBroadcastController.Blue = value;
                _colorBlue = value;
                NotifyPropertyChanged(nameof(ColorBlue));
                UpdateOverridePixelData();
            }
        }

        #region Art-Net Broadcast

        /// <summary>
        /// These pass straight through to App.ArtnetBroadcastController and raise no change
        /// notification of their own.
        /// </summary>
        public bool EnableArtnetBroadcast
        {
            get => App.ArtnetBroadcastController.Enabled;
            set => App.ArtnetBroadcastController.Enabled = value;
        }

        public ushort ArtnetBroadcastUniverses
        {
            get => App.ArtnetBroadcastController.UniversesToBroadcast;
            set => App.ArtnetBroadcastController.UniversesToBroadcast = value;
        }

        public ushort ArtnetBroadcastOffset
        {
            get => App.ArtnetBroadcastController.UniverseOffset;
            set => App.ArtnetBroadcastController.UniverseOffset = value;
        }

        public bool AnimateArtnetBroadcast
        {
            get => App.ArtnetBroadcastController.Animate;
            set => App.ArtnetBroadcastController.Animate = value;
        }

        /// <summary>
        /// Moving a color while both broadcast and override are off switches the override on first,
        /// so the new color is visible on the target devices right away.
        /// </summary>
        private void UpdateOverridePixelData()
        {
            if (!EnableArtnetBroadcast && !OverridePixelDataEnabled)
                OverridePixelDataEnabled = true;

            // Every override-capable device gets the color, whether or not its override is
            // enabled; each byte is scaled to 16 bits by 65535/255, which is exactly 257, so 255
            // becomes 65535 and 128 becomes 32896.
            foreach (var d in VPClient.Devices.Where(o => o is IOverridePixelDataCommand))
            {
                ((IOverridePixelDataCommand)d).OverridePixelData = ((ushort)(ColorRed * 65535 / 255),
                    (ushort)(ColorGreen * 65535 / 255),
                    (ushort)(ColorBlue * 65535 / 255));
            }
        }
        #endregion
        /// <summary>
        /// Chooses which devices show the override: the device being edited takes precedence over
        /// the selection, and every other override-capable device is switched off.
        /// </summary>
        private void UpdateOverridePixelEnabled()
        {
            if (OverridePixelDataEnabled)
            {
                if (App.DeviceBeingEdited != null)
                {
                    foreach (VPDevice dev in VPClient.Devices.Where(o => o is IOverridePixelDataCommand && o != App.DeviceBeingEdited))
                    {
                        (dev as IOverridePixelDataCommand).IsOverridePixelDataEnabled = false;
                    }
                    if (App.DeviceBeingEdited is IOverridePixelDataCommand)
                    {
                        (App.DeviceBeingEdited as IOverridePixelDataCommand).IsOverridePixelDataEnabled = true;
                    }
                }
                else
                {
                    // With override on, no edited device and no selection, the device flags are
                    // left as they were.
                    if (App.SelectedDevices == null)
                        return;
                    foreach (VPDevice dev in VPClient.Devices.Where(o => o is IOverridePixelDataCommand))
                    {
                        //Set OverridePixelDataEnabled to false if the unit is not selected
                        if (App.SelectedDevices.Contains(dev))
                        {
                            (dev as IOverridePixelDataCommand).IsOverridePixelDataEnabled = true;
                        }
                        else
                        {
                            (dev as IOverridePixelDataCommand).IsOverridePixelDataEnabled = false;
                        }
                    }
                }
            }
            else
            {
                // Override off: every override-capable device is cleared, the same action the
                // OverridePixelDataEnabled setter takes.
                VPClient.Devices.Where(o => o is IOverridePixelDataCommand).ToList().ForEach(o => (o as IOverridePixelDataCommand).IsOverridePixelDataEnabled = false);
            }
        }        
    }
}
