/*
 * One row of the firmware update list. It wraps a device and formats its name, IP, versions, state
 * and update progress for binding. Capabilities are found by testing which interfaces the device
 * implements. A missing capability gives an empty string, zero or null. The constructor subscribes
 * to the device's progress, status, type-info and bootloader-version events, each raising a change
 * for the matching property. Dispose removes the same handlers, so the owning list calls it before
 * dropping a row.
 */
using System;
using System.Linq;
using ObdaDex.Commands;

using ZaldaNor;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Models.Devices.Legacy;

namespace ObdaDex.ViewModels.FirmwareUpdate
{
    class UpdateFirmwareItemViewModel : BaseViewModel
    {
        public VPDevice Device;
        public String Name {
            get {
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
        public String Bootloader
        {
            get
            {
                // The bootloader version is shown as major.minor, e.g. (2, 5) gives "2.5". Devices
                // without the command, or with no version yet, show an empty string.
                if (Device is IGetBootloaderVersionCommand)
                {
                    (byte, byte)? bootVer = (Device as IGetBootloaderVersionCommand).BootloaderVersion;
                    if (bootVer!=null)
                    {
                        return String.Format("{0}.{1}", bootVer?.Item1, bootVer?.Item2);
                    } else
                    {
                        return "";
                    }
                } else
                {
                    return "";
                }
            }
        }
        public String CurrentFirmware
        {
            get
            {
                String firmwareVer = "";
                // The text is prefixed with "Bootloader " while the device is in its bootloader,
                // e.g. "Bootloader 3.14".
                if (Device.IsInBootloader)
                {
                    firmwareVer += "Bootloader ";
                }
                // Only the first two dot-separated parts are kept, and anything from a colon
                // onward is dropped, e.g. "3.14.7" gives "3.14" and "3.14:x.1" also gives "3.14".
                // A version with no dot is used whole.
                var firmVerSplit = Device.FirmwareVersion.Split('.');
                if (firmVerSplit.Count()>1)
                {
                    firmwareVer += (firmVerSplit[0] + "." + firmVerSplit[1]).Split(':')[0];
                }
                else
                {
                    firmwareVer += Device.FirmwareVersion;
                }
                return firmwareVer;
            }
        }
        public String AvailableFirmware
        {
            get
            {
                if (Device is IUpdateFirmware)
                {
                    // A device that can update but has no known available version shows an empty
                    // string. A device that cannot update returns null instead.
                    if ((Device as IUpdateFirmware).AvailableFirmwareVersion == null)
                    {
                        return "";
                    } else
                    {
                        // The first two dot-separated parts are kept, e.g. "4.2.1" gives "4.2".
                        String[] split = (Device as IUpdateFirmware).AvailableFirmwareVersion.Split('.');
                        return split[0] + "." + split[1]; 
                    }
                } else
                {
                    return null;
                }
            }
        }
        public String State
        {
            get
            {
                // The bootloader types are tested before LegacyDevice, so they read "Bootloader"
                // even if they also count as legacy devices.
                if (Device is LegacyBootloaderDevice || Device is LegacyBootloaderV4Device)
                {
                    return "Bootloader";
                } else if (Device is LegacyDevice)
                {
                    return "Legacy Device";
                } else
                {
                    // Other devices show the last part of their full type name, e.g.
                    // "A.B.FooDevice" gives "FooDevice".
                    return Device.GetType().ToString().Split('.').Last();
                }
            }
        }
        public double UpdateProgress
        {
            get
            {
                // A device that cannot be updated shows no progress.
                return (Device as IUpdateFirmware)?.UpdateProgress ?? 0;
            }
        }
        public String UpdateStatus
        {
            get
            {
                // A device that cannot update gives null here, which falls to the default along
                // with any unlisted status, so it shows an empty string.
                switch ((Device as IUpdateFirmware)?.UpdateStatus)
                {
                    case FirmwareUpdateStatus.Done:
                        return "Done";
                    case FirmwareUpdateStatus.FirmwareTransfered:
                        return "Transfer complete";
                    case FirmwareUpdateStatus.None:
                        return "None";
                    case FirmwareUpdateStatus.Updating:
                        return "Updating";
                    case FirmwareUpdateStatus.WaitingForReboot:
                        return "Waiting for reboot";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Only a device that implements IUpdateFirmware is subscribed to for status and progress.
        /// </summary>
        internal UpdateFirmwareItemViewModel(ZaldaNor.Models.Devices.VPDevice device)
        {
            Device = device;
            if (Device is IUpdateFirmware)
            {
                (Device as IUpdateFirmware).UpdateProgressUpdated += UpdateFirmwareItemViewModel_UpdateProgressUpdated;
                (Device as IUpdateFirmware).UpdateStatusUpdated += UpdateFirmwareItemViewModel_UpdateStatusUpdated;
            }
            Device.TypeInfoUpdated += Device_TypeInfoUpdated;
            if (Device is IGetBootloaderVersionCommand)
            {
                (Device as IGetBootloaderVersionCommand).BootloaderVersionUpdated += UpdateFirmwareItemViewModel_BootloaderVersionUpdated;
            }
        }

        private void UpdateFirmwareItemViewModel_BootloaderVersionUpdated()
        {
            NotifyPropertyChanged("Bootloader");
        }

        private void Device_TypeInfoUpdated()
        {
            NotifyPropertyChanged("CurrentFirmware");
        }

        private void UpdateFirmwareItemViewModel_UpdateStatusUpdated()
        {
            NotifyPropertyChanged("UpdateStatus");
        }

        private void UpdateFirmwareItemViewModel_UpdateProgressUpdated()
        {
            NotifyPropertyChanged("UpdateProgress");
        }
        
        /// <summary>
        /// Removes exactly the handlers the constructor added, by the same interface tests.
        /// </summary>
        public void Dispose()
        {
            if (Device is IUpdateFirmware)
            {
                (Device as IUpdateFirmware).UpdateProgressUpdated -= UpdateFirmwareItemViewModel_UpdateProgressUpdated;
                (Device as IUpdateFirmware).UpdateStatusUpdated -= UpdateFirmwareItemViewModel_UpdateStatusUpdated;
            }
            Device.TypeInfoUpdated -= Device_TypeInfoUpdated;
            if (Device is IGetBootloaderVersionCommand)
            {
                (Device as IGetBootloaderVersionCommand).BootloaderVersionUpdated -= UpdateFirmwareItemViewModel_BootloaderVersionUpdated;
            }
        }
    }
}
