/*
 * Exposes firmware update state, declared in order from None through Updating, FirmwareTransfered
 * and WaitingForReboot to Done. It also has a double progress value, and each of the two has its
 * own change event.
 */
using System;

namespace ZaldaNor.Models.Interfaces
{
    public enum FirmwareUpdateStatus
    {
        None,
        Updating,
        FirmwareTransfered,
        WaitingForReboot,
        Done
    }

    public interface IUpdateFirmware
    {

        event Action UpdateStatusUpdated;
        event Action UpdateProgressUpdated;
        FirmwareUpdateStatus UpdateStatus { get; set; }
        double UpdateProgress { get; set; }

        string AvailableFirmwareVersion { get; }

        void SpinUpdate();

        void UpdateFirmware();

    }
}
