/*
 * Holds the current device snapshot, a list of per-device settings rows, and raises
 * SnapShotUpdated each time it is replaced. A snapshot comes either from a CSV file, parsed line
 * by line into rows, or from a live DeviceList converted one device at a time into the same row
 * type. CompareSnapshotToDeviceList then counts the snapshot rows that have no live device with
 * the same IP, so a snapshot must have been set before it is called.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using ZaldaNor.Models;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Interfaces.Configurations;
using ZaldaNor.Models.Snapshot;

namespace ZaldaNor.Helpers
{
    public static class SnapshotHandler
    {
        /// <summary>
        /// Null until ReadSnapshotFromCsv, SetSnapshot or SetSnapshotFromDeviceList has run.
        /// </summary>
        public static SnapshotInfo Snapshot { get; private set; }

        public static event Action SnapShotUpdated;

        /// <summary>
        /// The first line is skipped as a header; each later line is a device row unless its first
        /// cell contains Date created, in which case its second cell becomes the save date. A parse
        /// error is rethrown before SetSnapshot, so the current snapshot stays as it was.
        /// </summary>
        public static void ReadSnapshotFromCsv(string path)
        {
            try
            {
                var snapInfo = new SnapshotInfo();

                using (StreamReader reader = new StreamReader(path))
                {
                    reader.ReadLine();

                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        // A plain comma split, so a comma inside a name shifts every later column.
                        var row = line.Split(',');

                        if (!row[0].Contains("Date created"))
                        {
                            snapInfo.Snapshot.Add(ParseCsvToSnapshotDeviceInfo(row));
                        }
                        else
                        {
                            snapInfo.dateSaved = row[1];
                        }
                    }
                }

                SetSnapshot(snapInfo);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error reading Snapshot");
                throw e;
            }
        }

        /// <summary>
        /// Expects at least 14 columns in export order; fewer columns throw an index error, and a
        /// bad number, IP or MAC throws a format error.
        /// </summary>
        static SnapshotDeviceInfo ParseCsvToSnapshotDeviceInfo(string[] csv)
        {
            var snapInfo = new SnapshotDeviceInfo();

            snapInfo.Link = Int32.Parse(csv[0]);
            snapInfo.Position = Int32.Parse(csv[1]);
            snapInfo.Name = csv[2];
            snapInfo.IP = IPAddress.Parse(csv[3]);
            // Colons in the CSV are turned into dashes, the form PhysicalAddress.Parse reads.
            snapInfo.MacAddress = PhysicalAddress.Parse(csv[4].Replace(':', '-'));
            snapInfo.Serial = csv[5];
            snapInfo.Universe = UInt16.Parse(csv[6]);
            snapInfo.DMXAddress = UInt16.Parse(csv[7]);
            snapInfo.Mode = csv[8];
            snapInfo.Frequency = csv[9];
            snapInfo.FirmwareVersion = csv[10];
            snapInfo.Calibration = csv[11];
            // Any cell containing Enabled counts as true; anything else, empty cells included,
            // counts as false.
            snapInfo.Flip = csv[12].Contains("Enabled") ? true : false;
            snapInfo.DarkBoot = csv[13].Contains("Enabled") ? true : false;
            return snapInfo;
        }

        public static void SetSnapshot(SnapshotInfo snap)
        {
            Snapshot = snap;
            // The event fires after the assignment, so handlers already read the new snapshot.
            SnapShotUpdated?.Invoke();
        }

        public static void SetSnapshotFromDeviceList(DeviceList deviceList)
        {
            SnapshotInfo snap = new SnapshotInfo();

            foreach (var device in deviceList)
                snap.Snapshot.Add(ToSnapshotDeviceInfo(deviceList, device));

            SetSnapshot(snap);
        }

        /// <summary>
        /// One device's row, as the snapshot and the CSV export store it. A device in no link, or
        /// without a value's interface, gets 0 for link, position, universe and address, empty
        /// names and serial, a zero MAC and false flags.
        /// </summary>
        public static SnapshotDeviceInfo ToSnapshotDeviceInfo(DeviceList deviceList, VPDevice device)
        {
            SnapshotDeviceInfo snapDevice = new SnapshotDeviceInfo();
            // Index lookups are zero-based, and the +1 makes Link and Position one-based; list
            // index 2 becomes link 3.
            snapDevice.Link = (deviceList.IndexOfList(device) ?? -1) + 1;
            snapDevice.Position = (deviceList.ChainIndex(device) ?? -1) + 1;
            snapDevice.Name = device.Name ?? "";
            snapDevice.IP = device.IP;
            snapDevice.MacAddress = (device as IMacAddressConfiguration)?.CurrentMacAddress ?? new PhysicalAddress(new byte[6]);
            snapDevice.Serial = device.SerialNumber ?? "";
            snapDevice.Universe = (device as IDmxUniverseConfiguration)?.DmxUniverse ?? 0;
            snapDevice.DMXAddress = (device as IDmxAddressConfiguration)?.DmxAddress ?? 0;
            snapDevice.Mode = (device as IModeConfiguration)?.CurrentMode?.Name ?? "";
            snapDevice.Frequency = (device as IFrequencyConfiguration)?.CurrentFrequency?.Name ?? "";
            snapDevice.FirmwareVersion = device.FirmwareVersion;
            snapDevice.Calibration = (device as IColorCalibrationModeConfiguration)?.CurrentColorCalibrationMode?.Name ?? "";
            snapDevice.Flip = (device as IFlipConfiguration)?.Flip ?? false;
            snapDevice.DarkBoot = (device as IBlackoutBootloaderConfiguration)?.BlackoutBootloader ?? false;
            return snapDevice;
        }

        /// <summary>
        /// Counts only snapshot rows that match no live device by IP; live devices missing from the
        /// snapshot are not counted.
        /// </summary>
        public static int CompareSnapshotToDeviceList(DeviceList deviceList)
        {
            var missingDevices = 0;
            foreach (var devSnap in Snapshot.Snapshot)
            {
                if(!deviceList.ToList().Exists(d => d.IP.Equals(devSnap.IP)))
                {
                    missingDevices++;
                }
            }
            return missingDevices;
        }
    }
}
