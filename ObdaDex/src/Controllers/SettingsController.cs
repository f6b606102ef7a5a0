using System;
using System.IO;
using ZaldaNor;

namespace ObdaDex.Controllers
{
    /// <summary>
    /// Where the program keeps its files: settings, firmware files and the snapshot.
    /// </summary>
    public static class SettingsController
    {
        public static string DataFolder => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObdaDex")).FullName;

        public static string FirmwareFolder => Directory.CreateDirectory(Path.Combine(DataFolder, "Firmware")).FullName;

        /// <summary>
        /// Where a browsed firmware file is copied to.
        /// </summary>
        public static string FirmwarePath => Path.Combine(FirmwareFolder, "Firmware.sfu");

        public static string SnapshotPath => Path.Combine(DataFolder, "Snapshot.csv");

        public static bool SnapshotExists => File.Exists(SnapshotPath);

        public static string SettingsPath => Path.Combine(DataFolder, "NetworkInterface.txt");
    }

    /// <summary>
    /// The user's settings, kept as one line of text in SettingsController.SettingsPath.
    /// </summary>
    public class Settings
    {
        private string _networkInterface;

        public string NetworkInterface
        {
            get => _networkInterface;
            set
            {
                _networkInterface = value;
                File.WriteAllText(SettingsController.SettingsPath, value);
            }
        }

        public static Settings Load()
        {
            return new Settings
            {
                _networkInterface = File.Exists(SettingsController.SettingsPath) ? File.ReadAllText(SettingsController.SettingsPath).Trim() : VPClient.NetworkDevice
            };
        }
    }
}
