/*
 * Drives the firmware update dialog for a given set of devices. The devices are kept in a private
 * list guarded by deviceLock, and the bound Devices rows are rebuilt from that list. When the
 * client's device list changes, a one-shot 100 ms timer restarts, so a burst of changes causes one
 * rebuild. A rebuild replaces any tracked device with a different object that the client now lists
 * at the same IP. IsUpdating looks at every client device, not only the tracked ones. While any of
 * them is updating, IsButtonVisible hides the button. PerformUpdate starts updates on tracked
 * devices that report an available version.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ObdaDex.Commands;
using System.Windows.Input;
using ZaldaNor;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Devices;
using System.Windows;
using System.Timers;

namespace ObdaDex.ViewModels.FirmwareUpdate
{
    class UpdateFirmwareViewModel : BaseViewModel
    {
        public ObservableCollection<UpdateFirmwareItemViewModel> Devices { get; set; } = new ObservableCollection<UpdateFirmwareItemViewModel>();
        /// <summary>
        /// A System.Timers timer raises Elapsed on a thread-pool thread, which is why the rebuild
        /// locks the list and marshals row changes to the dispatcher.
        /// </summary>
        Timer viewUpdateLimiter = new System.Timers.Timer();
        public Object deviceLock = new object();
        private List<VPDevice> devices = new List<VPDevice>();

        public UpdateFirmwareViewModel(List<VPDevice> devicesToUpdate)
        {
            // One-shot, so each Stop and Start in Devices_ListUpdated restarts the countdown. For
            // example, five list changes 30 ms apart lead to a single rebuild 100 ms after the
            // last one.
            viewUpdateLimiter.AutoReset = false;
            viewUpdateLimiter.Interval = 100; //ms
            viewUpdateLimiter.Elapsed += ViewUpdateLimiter_Elapsed;
            foreach (VPDevice device in devicesToUpdate)
            {
                Add(device);
            }

            VPClient.Devices.ListUpdated += Devices_ListUpdated;
            RegenerateView();
        }

        private void ViewUpdateLimiter_Elapsed(object sender, ElapsedEventArgs e)
        {
            RegenerateView();
        }

        private void RegenerateView()
        {
            lock(deviceLock)
            {
                foreach (VPDevice newDevice in VPClient.Devices)
                {
                    // Devices are matched by IP. When the client holds a different object at a
                    // tracked IP, the old one is swapped for it through Remove and Add, which
                    // moves the status subscription to the new object.
                    if (devices.Where(o => o.IP.Equals(newDevice.IP)).Count() > 0 && devices.Where(o => o.IP.Equals(newDevice.IP)).First() != newDevice)
                    {
                        Remove(devices.Where(o => o.IP.Equals(newDevice.IP)).First());
                        Add(newDevice);
                    }
                }
            }
            // Row view models are built on a thread-pool task from the list read under the lock.
            Task.Run(() => {

                List<UpdateFirmwareItemViewModel> returnList = new List<UpdateFirmwareItemViewModel>();
                lock (deviceLock)
                {
                    foreach (VPDevice device in devices)
                    {
                        returnList.Add(new UpdateFirmwareItemViewModel(device));
                    }
                }

                // The bound collection may only be read and changed on the UI thread, hence the
                // dispatcher. Old rows are disposed as they are dropped, so each device keeps only
                // one row subscribed to its events.
                Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                {
                    foreach (UpdateFirmwareItemViewModel device in Devices)
                    {
                        device.Dispose();
                    }
                    Devices.Clear();
                    foreach (UpdateFirmwareItemViewModel device in returnList)
                    {
                        Devices.Add(device);
                    }
                });
            });
            // These changes are raised right away, before the queued row swap runs on the UI
            // thread.
            NotifyPropertyChanged("IsUpdating");
            NotifyPropertyChanged("IsButtonVisible");
        }

        private void Devices_ListUpdated()
        {
            // Stop then Start resets the 100 ms countdown rather than letting an earlier one fire.
            viewUpdateLimiter.Stop();
            viewUpdateLimiter.Start();
        }

        void Add(VPDevice d)
        {
            // Only the status event is watched here, to refresh IsUpdating and the button; the
            // rows watch progress themselves.
            if (d is IUpdateFirmware)
            {
                (d as IUpdateFirmware).UpdateStatusUpdated += UpdateStateChanged;
            }
            devices.Add(d);
        }

        void Remove(VPDevice d)
        {
            if (d is IUpdateFirmware)
            {
                (d as IUpdateFirmware).UpdateStatusUpdated -= UpdateStateChanged;
            }
            devices.Remove(d);
        }

        void UpdateStateChanged()
        {
            NotifyPropertyChanged("IsUpdating");
            NotifyPropertyChanged("IsButtonVisible");
        }

        public bool IsUpdating
        {
            get
            {
                // A device counts as updating while its status is Updating, FirmwareTransfered or
                // WaitingForReboot. Done and None do not count.
                var updateableDevices = VPClient.Devices.Where(o => o is IUpdateFirmware);
                if (updateableDevices.Where(o =>
                    (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.Updating ||
                    (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.FirmwareTransfered ||
                    (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.WaitingForReboot
                    ).Count()>0)
                {
                    return true;
                } else
                {
                    return false;
                }
            }
        }

        public Visibility IsButtonVisible
        {
            get
            {
                if (!IsUpdating)
                {
                    return Visibility.Visible;
                } else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public ICommand PerformUpdate
        {
            get
            {
                // The command can run only while at least one device is tracked.
                return new RelayCommand(obj =>
                {
                    // Only devices with an available firmware version are sent an update; the rest
                    // are skipped. The list is read under deviceLock, as the rebuild changes it.
                    lock (deviceLock)
                    {
                        foreach (VPDevice device in devices.Where(o => o is IUpdateFirmware && ((o as IUpdateFirmware).AvailableFirmwareVersion != null)))
                        {
                            (device as IUpdateFirmware).UpdateFirmware();
                        }
                    }
                    // Raised after the updates are started, so the button hides at once if any
                    // device now reports an update in progress.
                    UpdateStateChanged();
                }, obj => (devices != null && devices.Count()>0));
            }
        }
    }
}
