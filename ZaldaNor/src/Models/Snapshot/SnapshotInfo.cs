/*
 * Snapshot of a device list: plain records of each device's link and position, addresses, settings
 * and firmware details, plus the date the snapshot object was created.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace ZaldaNor.Models.Snapshot
{
    public class SnapshotInfo
    {
        public List<SnapshotDeviceInfo> Snapshot { get; set; } = new List<SnapshotDeviceInfo>();
        /// <summary>
        /// Set when the object is created, as a short date string in the current culture.
        /// </summary>
        public string dateSaved = DateTime.Now.ToShortDateString();

    }

    public class SnapshotDeviceInfo
    {
        public int Link;
        public int Position;
        public string Name;
        public IPAddress IP;
        public PhysicalAddress MacAddress;
        public string Serial;
        public ushort Universe;
        public ushort DMXAddress;
        public string Mode;
        public string Frequency;

        public string FirmwareVersion;
        public string Calibration;

        public bool Flip;
        public bool DarkBoot;

    }
}
