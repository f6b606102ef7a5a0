/*
 * Keeps a bindable list of discovered devices in step with the device scan and the app-wide
 * selection. Progress, list and linked-list events from VPClient.Devices all go to UpdateList,
 * which rebuilds the list through GenerateData once scanning has stopped and no firmware update is
 * running. A forced rescan rebuilds the list straight away. Devices is shared between those
 * rebuilds and the SelectedDevices getter, so both touch it only under listLock, while the
 * selection itself lives in App.SelectedDevices.
 */
using ObdaDex.Views;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.Generic;
using ObdaDex.Controllers;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using System;
using System.Linq;
using ZaldaNor.Models.Devices;
using ObdaDex.Commands;
using System.Windows.Input;
using ZaldaNor;
using ZaldaNor.Models.Sensor;
using ZaldaNor.Models.Interfaces;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ObdaDex.ViewModels
{
    class DeviceListViewModel : BaseViewModel
    {
        //object lock for list updates
        private object listLock = new object();

        //Handle the dialogcoordinator
        private IDialogCoordinator dialogCoordinator;
        /// <summary>
        /// Set once the timeout dialog has been shown, so it appears only once while error devices
        /// remain; UpdateList clears it when ErrorDevices becomes empty.
        /// </summary>
        private bool TimedOut = false;

        //List of devices
        public List<DeviceItemViewModel> Devices { get; set; } = new List<DeviceItemViewModel>();

        //Update selected devices in the gui
        public object[] SelectedDevices
        {
            get
            {
                if (App.SelectedDevices == null) return null;

                object[] devices;
                // The result keeps the order of Devices, not of the selection, and selected
                // devices that are not listed are dropped.
                lock (listLock)
                    devices = Devices.Where(o => App.SelectedDevices.ToList().Contains(o.Device)).ToArray();

                return devices;
            }
            set
            {
                if (value != null)
                {
                    // Items that are not DeviceItemViewModel are skipped, and null clears the
                    // selection to an empty array rather than storing null.
                    List<VPDevice> devices = new List<VPDevice>();
                    foreach (var i in value)
                        if (i is DeviceItemViewModel)
                            devices.Add((i as DeviceItemViewModel).Device);
                    App.SelectedDevices = devices.ToArray();
                }
                else App.SelectedDevices = new VPDevice[] { };
            }
        }

        //check if list is being updated
        public bool IsInProgress => !(VPClient.Devices.UpdateProgress >= 1 || VPClient.Devices.Count() - VPClient.Devices.ErrorDevices.Count() <= 0);
        public float CurrentProgress => VPClient.Devices.UpdateProgress;

        public DeviceListViewModel(IDialogCoordinator instance)
        {
            App.SelectedObjectsUpdated += App_SelectedObjectsUpdated;
            VPClient.Devices.ProgressUpdated += UpdateList;
            VPClient.Devices.ListUpdated += UpdateList;
            VPClient.Devices.LinkedListUpdated += UpdateList;
            App.ForceRescanned += App_ForceRescanned;
            dialogCoordinator = instance;
            // Builds the first list from whatever the client already holds, since the events only
            // report later changes.
            UpdateList();
        }

        private void App_ForceRescanned()
        {
            GenerateData();
        }

        private void App_SelectedObjectsUpdated() => NotifyPropertyChanged("SelectedDevices");


        /**
         * Update the list when a device is found
         */
        private void UpdateList()
        {
            // progress == 1.0 => timeout
            // progress > 0.0f && progress < 1.0 => updating
            if (!this.IsInProgress && !AreDevicesInFirmwareUpdate())
            {
                // Reached only when IsInProgress is false: progress at 1 or above, or no devices
                // beyond the error devices, e.g. 2 devices both in error at progress 0.5.
                GenerateData();

                if (VPClient.Devices.Count() > 0)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            // Only a wait cursor is cleared, so a cursor set for another reason
                            // stays; the catch clears it anyway if the check throws.
                            if (Mouse.OverrideCursor == Cursors.Wait)
                                Mouse.OverrideCursor = null;
                        }
                        catch
                        {
                            Mouse.OverrideCursor = null;
                        }
                    }));
                }

                //Show popup if we didn't find anything
                if (VPClient.Devices.ErrorDevices.Count > 0 && !TimedOut)
                {
                    ShowTimeOutMessageDialog();
                }
                else if (VPClient.Devices.ErrorDevices.Count == 0) //Reset timeout check, for a rescan.
                {
                    TimedOut = false;
                }
            }

            // Sent on every call, even while scanning, so the progress display follows the scan
            // when the list is not rebuilt.
            NotifyPropertyChanged("CurrentProgress");
            NotifyPropertyChanged("IsInProgress");
        }

        /// <summary>
        /// Generate list async
        /// </summary>
        private async void GenerateData()
        {
            await Task.Run(() =>
            {
                lock (listLock)
                {
                    List<DeviceItemViewModel> data = new List<DeviceItemViewModel>() { };
                    // Only devices whose configuration has been fetched are listed, and a device
                    // whose IP prints as this fixed string is left out.
                    foreach (var device in VPClient.Devices.Where(o => o.IsConfigurationFetched == true && !o.IP.ToString().Equals("2.0.0.0")))
                        data.Add(new DeviceItemViewModel(device));

                    // Old view models are disposed, and a new list instance is assigned so the
                    // change notice after the await gives bindings a new reference.
                    foreach (var vm in Devices) vm.Dispose();
                    Devices.Clear();

                    Devices = new List<DeviceItemViewModel>(data);
                }
            });
            NotifyPropertyChanged("Devices");
        }

        /// <summary>
        /// Timeout popup handling
        /// </summary>
        private void ShowTimeOutMessageDialog()
        {
            //Show popup telling that the scan timed out
            dialogCoordinator.ShowMessageAsync(this, "Scan timed out", "Will continue scanning...\nCurrent online devices will be shown");
            TimedOut = true;
        }

        /// <summary>
        /// Checks if any devices are currently being updated.
        /// </summary>
        /// <returns></returns>
        private bool AreDevicesInFirmwareUpdate()
        {
            //Return the list of devices being updated
            return VPClient.Devices.Where(o =>
                ((o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.Updating ||
                (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.FirmwareTransfered ||
                (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.WaitingForReboot)
            ).Count() > 0;

        }

    }
}
