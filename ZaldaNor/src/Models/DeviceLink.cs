/*
 * Groups the devices that share one LED link and forwards their configuration-change events as a
 * single LinkInfoUpdated notification. Add and InsertDevAndMac record a device and hook
 * UpdateLinkInfo to whichever of five configuration events it exposes. Remove and Dispose unhook
 * those handlers again. MAC addresses are kept in a separate private list that ContainsMac
 * searches by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Interfaces.Configurations;
using System.Net.NetworkInformation;

namespace ZaldaNor.Models
{
    /// <summary>
    ///     Contains information that is shared across a common LED connection / Link
    /// </summary>
    public class DeviceLink
    {
        /// <summary>
        ///     All devices on link. Can be mixed between legacy and ZVS.
        /// </summary>
        public List<VPDevice> Devices { get; internal set; } = new List<VPDevice>();
        /// <summary>
        ///     Mac adresses for _all_ devices on link. Can contain mixed legacy and ZVS.
        /// </summary>
        private List<PhysicalAddress> MacAdrresses { get; set; } = new List<PhysicalAddress>();
        /// <summary>
        ///     Raised when a configuration of a device on the link changes.
        /// </summary>
        public event Action LinkInfoUpdated;
        /// <summary>
        /// Appends without a duplicate check, so adding the same device twice subscribes its
        /// handlers twice and each change then raises LinkInfoUpdated twice. A device that
        /// implements several of the interfaces gets one subscription per interface.
        /// </summary>
        internal void Add(VPDevice dev)
        {
            Devices.Add(dev);
            if (dev is IModeConfiguration) (dev as IModeConfiguration).CurrentModeUpdated += UpdateLinkInfo;
            if (dev is IFrequencyConfiguration) (dev as IFrequencyConfiguration).CurrentFrequencyUpdated += UpdateLinkInfo;
            if (dev is IColorCalibrationModeConfiguration) (dev as IColorCalibrationModeConfiguration).CurrentColorCalibrationModeUpdated += UpdateLinkInfo;
            if (dev is IFlipConfiguration) (dev as IFlipConfiguration).FlipUpdated += UpdateLinkInfo;
            if (dev is IBlackoutBootloaderConfiguration) (dev as IBlackoutBootloaderConfiguration).BlackoutBootloaderUpdated += UpdateLinkInfo;
        }
        /// <summary>
        /// Puts the device and its MAC at the same index so the two lists line up at that position.
        /// The index must lie within 0..Count of each list, or List.Insert throws
        /// ArgumentOutOfRangeException; if only the second insert throws, the device is already in
        /// Devices but no handlers are hooked.
        /// </summary>
        internal void InsertDevAndMac(int index, VPDevice dev, PhysicalAddress mac)
        {
            Devices.Insert(index, dev);
            MacAdrresses.Insert(index, mac);
            if (dev is IModeConfiguration) (dev as IModeConfiguration).CurrentModeUpdated += UpdateLinkInfo;
            if (dev is IFrequencyConfiguration) (dev as IFrequencyConfiguration).CurrentFrequencyUpdated += UpdateLinkInfo;
            if (dev is IColorCalibrationModeConfiguration) (dev as IColorCalibrationModeConfiguration).CurrentColorCalibrationModeUpdated += UpdateLinkInfo;
            if (dev is IFlipConfiguration) (dev as IFlipConfiguration).FlipUpdated += UpdateLinkInfo;
            if (dev is IBlackoutBootloaderConfiguration) (dev as IBlackoutBootloaderConfiguration).BlackoutBootloaderUpdated += UpdateLinkInfo;
        }
        /// <summary>
        /// Drops whatever the device event reported and raises a parameterless notification, so
        /// subscribers learn that something on the link changed but not which device or setting.
        /// With no subscribers it does nothing.
        /// </summary>
        private void UpdateLinkInfo()
        {
            LinkInfoUpdated?.Invoke();
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and returns quietly if the device is
        /// absent. In that case the unsubscriptions are harmless no-ops.
        /// </summary>
        internal void Remove(VPDevice dev)
        {
            Devices.Remove(dev);
            if (dev is IModeConfiguration) (dev as IModeConfiguration).CurrentModeUpdated -= UpdateLinkInfo;
            if (dev is IFrequencyConfiguration) (dev as IFrequencyConfiguration).CurrentFrequencyUpdated -= UpdateLinkInfo;
            if (dev is IColorCalibrationModeConfiguration) (dev as IColorCalibrationModeConfiguration).CurrentColorCalibrationModeUpdated -= UpdateLinkInfo;
            if (dev is IFlipConfiguration) (dev as IFlipConfiguration).FlipUpdated -= UpdateLinkInfo;
            if (dev is IBlackoutBootloaderConfiguration) (dev as IBlackoutBootloaderConfiguration).BlackoutBootloaderUpdated -= UpdateLinkInfo;
        }

        internal void AddMac(PhysicalAddress mac)
        {
            MacAdrresses.Add(mac);
        }

        /// <summary>
        /// Matches with PhysicalAddress.Equals, which compares the address bytes, so a separately
        /// built instance with the same six bytes is found. An empty list yields false.
        /// </summary>
        internal bool ContainsMac(PhysicalAddress mac)
        {
            var macs = MacAdrresses.Where(o => o.Equals(mac));
            if (macs.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unhooks every device's handlers but keeps the Devices list, so the devices stay listed
        /// yet no longer raise LinkInfoUpdated.
        /// </summary>
        public void Dispose()
        {
            foreach (var d in Devices)
            {
                if (d is IModeConfiguration) (d as IModeConfiguration).CurrentModeUpdated -= UpdateLinkInfo;
                if (d is IFrequencyConfiguration) (d as IFrequencyConfiguration).CurrentFrequencyUpdated -= UpdateLinkInfo;
                if (d is IColorCalibrationModeConfiguration) (d as IColorCalibrationModeConfiguration).CurrentColorCalibrationModeUpdated -= UpdateLinkInfo;
                if (d is IFlipConfiguration) (d as IFlipConfiguration).FlipUpdated -= UpdateLinkInfo;
                if (d is IBlackoutBootloaderConfiguration) (d as IBlackoutBootloaderConfiguration).BlackoutBootloaderUpdated -= UpdateLinkInfo;
            }
        }
    }
}
