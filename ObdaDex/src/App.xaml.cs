using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ObdaDex.Controllers;
using ObdaDex.Views;
using ZaldaNor;
using ZaldaNor.Helpers;
using ZaldaNor.Models.Devices;

namespace ObdaDex
{
    /// <summary>
    /// Starts the program: settings, the device library, firmware files, the saved snapshot and the
    /// Art-Net broadcaster, then the main window. Holds the state the view models share.
    /// </summary>
    public partial class App : Application
    {
        public static Settings Settings { get; private set; }
        public static ArtnetBroadcastController ArtnetBroadcastController { get; private set; }

        public static event Action SelectedObjectsUpdated;
        public static event Action<VPDevice> DeviceBeingEditedUpdated;
        public static event Action FactoryDefaultEnabledUpdated;
        public static event Action ForceRescanned;
        public static event Action<int> ProgressBarActivated;

        private static VPDevice[] _selectedDevices;
        private static VPDevice _deviceBeingEdited;
        private static bool _factoryDefaultEnabled;
        private static readonly List<Window> popups = new List<Window>();

        /// <summary>
        /// The devices selected in the device grid; null until the grid has reported a selection.
        /// </summary>
        public static VPDevice[] SelectedDevices
        {
            get => _selectedDevices;
            set
            {
                _selectedDevices = value;
                SelectedObjectsUpdated?.Invoke();
            }
        }

        /// <summary>
        /// The device whose row the device grid is editing, or null.
        /// </summary>
        public static VPDevice DeviceBeingEdited
        {
            get => _deviceBeingEdited;
            set
            {
                _deviceBeingEdited = value;
                DeviceBeingEditedUpdated?.Invoke(value);
            }
        }

        public static bool FactoryDefaultEnabled
        {
            get => _factoryDefaultEnabled;
            set
            {
                _factoryDefaultEnabled = value;
                FactoryDefaultEnabledUpdated?.Invoke();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Settings = Settings.Load();
            VPClient.NetworkDevice = Settings.NetworkInterface;
            VPClient.Start();
            VPClient.LoadFirmwares(Directory.GetFiles(SettingsController.FirmwareFolder));
            if (SettingsController.SnapshotExists)
                SnapshotHandler.ReadSnapshotFromCsv(SettingsController.SnapshotPath);
            ArtnetBroadcastController = new ArtnetBroadcastController();
            try
            {
                ArtnetBroadcastController.NetworkAdapter = Settings.NetworkInterface;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Art-Net adapter {0} could not be opened: {1}", Settings.NetworkInterface, ex.Message);
            }
            new MainWindow().Show();
        }

        public static void ActivateProgressBar(int seconds)
        {
            ProgressBarActivated?.Invoke(seconds);
        }

        /// <summary>
        /// Shows a view, or a message string, in a window of its own; may be called off the UI thread.
        /// </summary>
        public static void ShowPopup(string title, object content)
        {
            Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                var window = new Window
                {
                    Title = title,
                    Content = content is string message ? new DialogPopup(message) : content,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Owner = Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                window.Closed += (s, e) => popups.Remove(window);
                popups.Add(window);
                window.Show();
            }));
        }

        public static void CloseAllPopups()
        {
            Current.Dispatcher.BeginInvoke((Action)(() => popups.ToList().ForEach(o => o.Close())));
        }

        /// <summary>
        /// Restarts the device library on the saved network interface; the devices found on the old
        /// one are dropped and the list is rebuilt. The library's workers end before it starts again,
        /// and the list is empty by its first search, so that search takes a new mute token and
        /// the devices muted before answer again.
        /// </summary>
        public static async void ReloadZaldaNor()
        {
            await VPClient.Stop(true);
            VPClient.NetworkDevice = Settings.NetworkInterface;
            VPClient.Devices.Clear();
            VPClient.Start();
            ForceRescanned?.Invoke();
        }
    }
}
