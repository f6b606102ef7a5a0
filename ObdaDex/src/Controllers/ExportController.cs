using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZaldaNor;
using ZaldaNor.Helpers;
using ZaldaNor.Models.Devices;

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
        /// The row of SnapshotHandler.ToSnapshotDeviceInfo, so the file and the snapshot held in
        /// memory agree.
        /// </summary>
        static string Row(VPDevice d)
        {
            var s = SnapshotHandler.ToSnapshotDeviceInfo(VPClient.Devices, d);
            return string.Join(",", s.Link, s.Position, s.Name, s.IP,
                string.Join(":", s.MacAddress.GetAddressBytes().Select(b => b.ToString("X2"))),
                s.Serial, s.Universe, s.DMXAddress, s.Mode, s.Frequency, s.FirmwareVersion, s.Calibration,
                s.Flip ? "Enabled" : "Disabled",
                s.DarkBoot ? "Enabled" : "Disabled");
        }
    }
}
