/*
 * Runs a background loop that advances firmware updates for devices implementing IUpdateFirmware.
 * On each pass it either spins every device still in the Updating state, or, when none is
 * updating, resets devices whose firmware was transferred or that are waiting for reboot and marks
 * them WaitingForReboot. Exceptions inside a pass are written to the console and the loop
 * continues.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZaldaNor.Helpers;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Firmwares;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Interfaces.Commands;

namespace ZaldaNor.Controllers
{
    public class DeviceFirmwareUpdater
    {
        public int Rate { get; set; } = 2;

        private bool KillWorker = false;

        private BackgroundWorker bgw = new BackgroundWorker();

        internal DeviceFirmwareUpdater()
        {
            bgw.DoWork += Bgw_DoWork;
        }

        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!KillWorker)
            {
                try
                {
                    // Updating devices take priority: the reset branch runs only on passes where
                    // no device is Updating, so no device is reset while another is still being
                    // updated.
                    if (VPClient.Devices.Where(o => o is IUpdateFirmware).Where(o => (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.Updating).Count() > 0)
                    {
                        foreach (IUpdateFirmware d in VPClient.Devices.Where(o => o is IUpdateFirmware).Where(o => (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.Updating))
                        {
                            d.SpinUpdate();
                        }
                        // Only this branch sleeps at the configured Rate; with the default 2 the
                        // pause is 500 ms.
                        Thread.Sleep((int)(1f / Rate * 1000));
                    }
                    else if (VPClient.Devices.Where(o => o is IUpdateFirmware).Where(o => (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.FirmwareTransfered || (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.WaitingForReboot).Count() > 0)
                    {
                        foreach (IUpdateFirmware d in VPClient.Devices.Where(o => o is IUpdateFirmware).Where(o => (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.FirmwareTransfered || (o as IUpdateFirmware).UpdateStatus == FirmwareUpdateStatus.WaitingForReboot))
                        {
                            // Devices without a reset command are still moved to WaitingForReboot.
                            if (d is IResetDeviceCommand)
                            {
                                (d as IResetDeviceCommand).Reset();
                            }
                            d.UpdateStatus = FirmwareUpdateStatus.WaitingForReboot;
                        }
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    // Catching here keeps an exception from one device call from ending the
                    // worker, and the short sleep keeps a repeating error from spinning the loop.
                    Console.WriteLine("Exception in firmware updater: {0}", ex);
                    Thread.Sleep(100);
                }
            }
        }

        internal void Start()
        {
            KillWorker = false;
            if (!bgw.IsBusy)
                bgw.RunWorkerAsync();
        }

        internal async Task Stop(bool waitForTermination = false)
        {
            if (bgw == null)
                return;
            KillWorker = true;
            if (waitForTermination)
                await Task.Run(() =>
                {
                    while (bgw.IsBusy)
                        Thread.Sleep(50);
                });
        }

        internal FirmwarePack GetFirmware(VPDevice device)
        {
            return FirmwareHandler.GetFirmware(device);
        }
    }
}
