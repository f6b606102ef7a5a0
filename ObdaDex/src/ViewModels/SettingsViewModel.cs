/*
 * Backs the settings view: choosing a network, loading a firmware file and toggling
 * factory-default mode. The network list is filled lazily from local Ethernet adapters and cached.
 * Choosing a network saves it, reloads the client and points the broadcast controller at it.
 * Firmware and factory-default state live in SettingsController and App, and the App event keeps
 * the factory-default button label current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using ObdaDex.Commands;
using ObdaDex.Controllers;
using ZaldaNor;

namespace ObdaDex.ViewModels
{
    class SettingsViewModel : BaseViewModel
    {
        public string[] _availableNetworks;

        public string _loadFirmwareStatus = "";

        public SettingsViewModel()
        {
            App.FactoryDefaultEnabledUpdated += App_FactoryDefaultEnabledUpdated;
        }

        private void App_FactoryDefaultEnabledUpdated()
        {
            NotifyPropertyChanged("FactoryDefaultContent");
        }

        public string[] AvailableNetworks
        {
            get
            {
                // Filled on first read only; adapters added later are not listed until
                // UpdateNetworks runs again.
                if (_availableNetworks == null)
                    UpdateNetworks();

                return _availableNetworks;
            }
        }

        public string SelectedNetworkInterface
        {
            get => App.Settings.NetworkInterface;
            set
            {
                App.Settings.NetworkInterface = value;
                // The setting is saved before the reload, so the reloaded client can pick up the
                // new interface.
                App.ReloadZaldaNor();
                App.ArtnetBroadcastController.NetworkAdapter = value;
            }
        }
        public string VersionString
        {
            get
            {
                var version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
                return string.Format("Version: {0}.{1}.{2}", version.Major.ToString(), version.Minor.ToString(), version.Build.ToString());
            }
        }

        public string LoadFirmwareStatus
        {
            get { return _loadFirmwareStatus; }
            set
            {

                _loadFirmwareStatus = value;
                NotifyPropertyChanged("LoadFirmwareStatus");
            }
        }

        public ICommand BrowseFirmwareCommand => new RelayCommand((obj) => {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "ELVABEX Firmware Update (*.sfu)|*.sfu";
            if (openFileDialog.ShowDialog() == true)
            {
                // File.Copy without overwrite fails if the target exists, so the old file is
                // deleted first; if the dialog is cancelled nothing changes.
                System.IO.File.Delete(SettingsController.FirmwarePath);
                System.IO.File.Copy(openFileDialog.FileName, SettingsController.FirmwarePath);
                // Reloads every file in the firmware folder, not just the one copied, and reports
                // the outcome in the status text.
                LoadFirmwareStatus = ZaldaNor.VPClient.LoadFirmwares(System.IO.Directory.GetFiles(SettingsController.FirmwareFolder))
                    ? "New firmware successfully loaded" : "New firmware could not be loaded";
            }
        }, (param) => true);

        private void UpdateNetworks()
        {
            //Fetch available network connections
            List<String> connectionsAvailable = new List<String>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            connectionsAvailable.Add(ip.Address.ToString());
                        }
                    }
                }
            }
            _availableNetworks = connectionsAvailable.ToArray();
            NotifyPropertyChanged("AvailableNetworks");
        }

        public ICommand EnableFactoryDefaultCommand => new RelayCommand((obj) => {
            App.FactoryDefaultEnabled = !App.FactoryDefaultEnabled;
        }, (param) => true);

        public string FactoryDefaultContent
        {
            get
            {
                // The label names the action a click will take, so it shows the opposite of the
                // current state.
                if (App.FactoryDefaultEnabled) return "Disable Factory Default";
                return "Enable Factory Default";
            }
        }
    }
}
