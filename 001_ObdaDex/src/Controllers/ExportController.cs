using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using ZaldaNor;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Interfaces.Configurations;

namespace ObdaDex.Controllers
{
    /// <summary>
    /// Writes devices to CSV files in the layout that SnapshotHandler.ReadSnapshotFromCsv reads:
    /// a header row, one row per device, and for a snapshot a "Date created" row.
    /// </summary>
    public static class ExportController
    {
        const string Header = "Link,Position,Name,IP,MAC,Serial,Universe,DMX Address,Mode,Frequency,Firmware,Calibration,Flip,Dark Boot";

        public static bool ExportToSnapShotCsv(List<VPDevice> devices)
        {
            return Write(SettingsController.SnapshotPath, devices, "Date created," + DateTime.Now.ToShortDateString());
        }

        public static bool ExportToCsv(List<VPDevice> devices, string fileName)
        {
            return Write(fileName, devices, null);
        }

        static bool Write(string path, List<VPDevice> devices, string dateRow)
        {
            try
            {
                var lines = new List<string> { Header };
                lines.AddRange(devices.Select(Row));
                if (dateRow != null)
                    lines.Add(dateRow);
                File.WriteAllLines(path, lines);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not write {0}: {1}", path, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Link and position are one-based, as the device grid shows them; 0 for a device in no link.
        /// </summary>
        static string Row(VPDevice d)
        {
            return string.Join(",",
                (VPClient.Devices.IndexOfList(d) ?? -1) + 1,
                (VPClient.Devices.ChainIndex(d) ?? -1) + 1,
                d.Name,
                d.IP,
                string.Join(":", ((d as IMacAddressConfiguration)?.CurrentMacAddress ?? new PhysicalAddress(new byte[6])).GetAddressBytes().Select(b => b.ToString("X2"))),
                d.SerialNumber,
                (d as IDmxUniverseConfiguration)?.DmxUniverse ?? 0,
                (d as IDmxAddressConfiguration)?.DmxAddress ?? 0,
                (d as IModeConfiguration)?.CurrentMode?.Name,
                (d as IFrequencyConfiguration)?.CurrentFrequency?.Name,
                d.FirmwareVersion,
                (d as IColorCalibrationModeConfiguration)?.CurrentColorCalibrationMode?.Name,
                (d as IFlipConfiguration)?.Flip == true ? "Enabled" : "Disabled",
                (d as IBlackoutBootloaderConfiguration)?.BlackoutBootloader == true ? "Enabled" : "Disabled");
        }
    }
}
