/*
 * Wraps one device as a row in the addressing grid, reading name, IP, universe and address from
 * the device on every get, so a row never holds a stale copy. Link and chain positions are looked
 * up in the client's device list each time. The constructor subscribes only to the change events
 * the device supports, and each handler raises the matching property change so the bound cell
 * re-reads it.
 */
using System;
using ObdaDex.Commands;
using ZaldaNor;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Interfaces.Configurations;

namespace ObdaDex.ViewModels.Addressing
{
    /// <summary>
    /// Grid row for addressing; shows 1-based link and chain positions and the 1-based DMX address.
    /// </summary>
    class AddressingDeviceItemViewModel : BaseViewModel
    {
        public VPDevice Device;
        public int? LinkIndex
        {
            get
            {
                var index = VPClient.Devices.IndexOfList(Device);
                // The list index is 0-based; adding 1 gives the position shown, and null means the
                // device is not in a list.
                return index == null ? (int?)null : index + 1;
            }
        }
        public int? ChainIndex
        {
            get
            {
                // The client's chain position is 0-based, so +1 gives the shown value, as with
                // LinkIndex; a device outside any chain stays null.
                var index = VPClient.Devices.ChainIndex(Device);
                return index == null ? (int?)null : index + 1;
            }
        }
        public String Name
        {
            get
            {
                return Device.Name;
            }
        }
        public String IP
        {
            get
            {
                return Device.IP.ToString();
            }
        }
        public int? Universe
        {
            get
            {
                // The universe is shown exactly as stored, unlike Address, which is shifted by
                // one; devices without a universe setting show an empty cell.
                if (Device is IDmxUniverseConfiguration)
                {
                    return (Device as IDmxUniverseConfiguration).DmxUniverse;
                } else
                {
                    return null;
                }
            }
        }
        public int? Address
        {
            get
            {
                if (Device is IDmxAddressConfiguration)
                {
                    var val = (Device as IDmxAddressConfiguration).DmxAddress;
                    if(val == null)
                    {
                        return null;
                    } else
                    {
                        // Devices store 0-based addresses; showing +1 gives the usual 1..512 DMX
                        // numbering.
                        return val + 1;
                    }
                } else
                {
                    return null;
                }
            }
        }

        internal AddressingDeviceItemViewModel(ZaldaNor.Models.Devices.VPDevice device)
        {
            Device = device;
            // A device lacking either interface never gets a handler for it, so its Universe or
            // Address cell is never refreshed and stays null.
            if(Device is IDmxUniverseConfiguration)
            {
                (Device as IDmxUniverseConfiguration).DmxUniverseUpdated += DeviceItemViewModel_DmxUniverseUpdated;
            }
            if(Device is IDmxAddressConfiguration)
            {
                (Device as IDmxAddressConfiguration).DmxAddressUpdated += DeviceItemViewModel_DmxAddressUpdated;
            }
        }
        
        private void DeviceItemViewModel_DmxAddressUpdated()
        {
            // The string must match the property name exactly, or the binding ignores the
            // notification and the cell keeps its old value.
            NotifyPropertyChanged("Address");
        }

        private void DeviceItemViewModel_DmxUniverseUpdated()
        {
            NotifyPropertyChanged("Universe");
        }
    }
}
