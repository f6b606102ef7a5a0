/*
 * Runs a background polling loop that drives each device in VPClient.Devices whose configuration
 * is not yet fetched toward having all its configuration values filled in. On each pass, for every
 * interface a device implements, it checks whether the cached value is still null or empty. If so,
 * it calls the matching Fetch method and marks the pass incomplete. A device is flagged as fetched
 * only on a pass where nothing had to be requested, so a device missing any value needs at least
 * two passes. Devices that stay incomplete past the retry limit go on the shared error-device list
 * and come off it once complete.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Models.Interfaces.Configurations;

namespace ZaldaNor.Controllers
{
    internal class DeviceConfigurationFetcher
    {
        /// <summary>
        /// Passes per second; the pause after each pass is (1 / Rate) * 1000 ms, so the default 0.5
        /// gives 2000 ms.
        /// </summary>
        public float Rate { get; set; } = 0.5f;

        /// <summary>
        /// Read by the worker only at the top of each pass, so setting it does not interrupt a pass
        /// already running or its sleep.
        /// </summary>
        private bool KillWorker = false;

        private BackgroundWorker bgw = new BackgroundWorker();
        /// <summary>
        /// Compared against each device's ConfigurationFetchCounter; a device is reported as an
        /// error once that counter exceeds this value.
        /// </summary>
        private const int Retries = 60;

        internal DeviceConfigurationFetcher()
        {
            bgw.DoWork += Bgw_DoWork;
        }

        public void Start()
        {
            KillWorker = false;
            // If a previous Stop has not finished yet, the still-running loop sees the cleared
            // flag and carries on, instead of a second worker being started.
            if (!bgw.IsBusy)
                bgw.RunWorkerAsync();
        }

        public async Task Stop(bool waitForTermination = false)
        {
            // Only requests the end; the worker first finishes its current pass and the sleep that
            // follows it.
            KillWorker = true;
            // When asked to wait, IsBusy is polled every 50 ms on a thread-pool thread so the
            // caller's thread is not blocked.
            if (waitForTermination)
                await Task.Run(() =>
                {
                    while (bgw.IsBusy)
                        Thread.Sleep(50);
                });
        }

        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!KillWorker)
            {
                // The Where filter is evaluated again on every pass, so devices added to the list
                // later are picked up without restarting the worker.
                foreach (var d in VPClient.Devices.Where(d => !d.IsConfigurationFetched))
                {
                    // Set whenever a Fetch call is issued in this pass; the check does not look at
                    // what the call returns, and a value it fills in is only seen when the same
                    // property is tested on a later pass.
                    bool needFetch = false;
                    // Configurations with a list of options and a current choice test the two
                    // separately, so each missing part triggers its own fetch.
                    if (d is IModeConfiguration)
                    {
                        if ((d as IModeConfiguration).AvailableModeConfigurations == null)
                        {
                            (d as IModeConfiguration).FetchAvailableModes();
                            needFetch = true;
                        }
                        if ((d as IModeConfiguration).CurrentMode == null)
                        {
                            (d as IModeConfiguration).FetchCurrentMode();
                            needFetch = true;
                        }
                    }

                    if (d is IFrequencyConfiguration)
                    {
                        if ((d as IFrequencyConfiguration).AvailableFrequencyConfigurations == null)
                        {
                            (d as IFrequencyConfiguration).FetchAvailableFrequencies();
                            needFetch = true;
                        }
                        if ((d as IFrequencyConfiguration).CurrentFrequency == null)
                        {
                            (d as IFrequencyConfiguration).FetchCurrentFrequency();
                            needFetch = true;
                        }
                    }

                    if (d is IDmxUniverseConfiguration)
                    {
                        // Scalar settings are nullable values, so a missing value is tested with
                        // HasValue rather than a null check.
                        if (!(d as IDmxUniverseConfiguration).DmxUniverse.HasValue)
                        {
                            (d as IDmxUniverseConfiguration).FetchDmxUniverse();
                            needFetch = true;
                        }
                    }

                    if (d is IIpAddresConfiguration)
                    {
                        if ((d as IIpAddresConfiguration).CurrentConfiguredIp == null)
                        {
                            (d as IIpAddresConfiguration).FetchConfiguredIpAddress();
                            needFetch = true;
                        }
                    }

                    if (d is ILongNameConfiguration)
                    {
                        if ((d as ILongNameConfiguration).LongName == null)
                        {
                            (d as ILongNameConfiguration).FetchLongName();
                            needFetch = true;
                        }
                    }

                    if (d is IMacAddressConfiguration)
                    {
                        if ((d as IMacAddressConfiguration).CurrentMacAddress == null)
                        {
                            (d as IMacAddressConfiguration).FetchMacAddress();
                            needFetch = true;
                        }
                    }

                    if (d is ISerialConfiguration)
                    {
                        if ((d as ISerialConfiguration).ConfiguredSerialNumber == null)
                        {
                            (d as ISerialConfiguration).FetchSerial();
                            needFetch = true;
                        }
                    }

                    if (d is IShortNameConfiguration)
                    {
                        if ((d as IShortNameConfiguration).ShortName == null)
                        {
                            (d as IShortNameConfiguration).FetchShortName();
                            needFetch = true;
                        }
                    }

                    if (d is IDmxAddressConfiguration)
                    {
                        if (!(d as IDmxAddressConfiguration).DmxAddress.HasValue)
                        {
                            (d as IDmxAddressConfiguration).FetchDmxAddress();
                            needFetch = true;
                        }
                    }

                    if (d is IMacsOnSecondaryPortCommand)
                    {
                        if ((d as IMacsOnSecondaryPortCommand).MacsOnSecoundaryPort == null)
                        {
                            (d as IMacsOnSecondaryPortCommand).FetchKnownMacs();
                            needFetch = true;
                        }
                    }

                    if (d is IFlipConfiguration)
                    {
                        if (!(d as IFlipConfiguration).Flip.HasValue)
                        {
                            (d as IFlipConfiguration).FetchFlip();
                            needFetch = true;
                        }
                    }

                    if (d is IBlackoutBootloaderConfiguration)
                    {
                        if (!(d as IBlackoutBootloaderConfiguration).BlackoutBootloader.HasValue)
                        {
                            (d as IBlackoutBootloaderConfiguration).FetchBlackoutBootloader();
                            needFetch = true;
                        }
                    }

                    if (d is IColorCalibrationModeConfiguration)
                    {
                        if ((d as IColorCalibrationModeConfiguration).AvailableColorCalibrationConfigurations == null)
                        {
                            (d as IColorCalibrationModeConfiguration).FetchAvailableColorCalibrationModes();
                            needFetch = true;
                        }
                        if ((d as IColorCalibrationModeConfiguration).CurrentColorCalibrationMode == null)
                        {
                            (d as IColorCalibrationModeConfiguration).FetchCurrentColorCalibrationMode();
                            needFetch = true;
                        }
                    }

                    if (d is IGetBootloaderVersionCommand)
                    {
                        if (!(d as IGetBootloaderVersionCommand).BootloaderVersion.HasValue)
                        {
                            (d as IGetBootloaderVersionCommand).FetchBootloaderVersion();
                            needFetch = true;
                        }
                    }

                    if (d is IVLedConfiguration)
                    {
                        if (!(d as IVLedConfiguration).VLed.HasValue)
                        {
                            (d as IVLedConfiguration).FetchVLed();
                            needFetch = true;
                        }
                    }

                    if (d is IDeviceTypeConfiguration)
                    {
                        if ((d as IDeviceTypeConfiguration).AvailableDeviceTypeConfigurations == null)
                        {
                            (d as IDeviceTypeConfiguration).FetchAvailableDeviceTypes();
                            needFetch = true;
                        }
                        if ((d as IDeviceTypeConfiguration).CurrentDeviceType == null)
                        {
                            (d as IDeviceTypeConfiguration).FetchCurrentDeviceType();
                            needFetch = true;
                        }
                    }

                    // Merge-method settings are only requested from devices reporting a
                    // ProtocolVersion above 0; a version 0 device is never asked for them and can
                    // still be marked fetched.
                    if (d.ProtocolVersion > 0 && d is IMergeMethodConfiguration)
                    {
                        if ((d as IMergeMethodConfiguration).AvailableMergeMethodConfigurations == null)
                        {
                            (d as IMergeMethodConfiguration).FetchAvailableMergeMethods();
                            needFetch = true;
                        }
                        if ((d as IMergeMethodConfiguration).CurrentMergeMethod == null)
                        {
                            (d as IMergeMethodConfiguration).FetchCurrentMergeMethod();
                            needFetch = true;
                        }
                    }

                    if (d is IBootloaderConfiguredType)
                    {
                        if (!(d as IBootloaderConfiguredType).BootloaderConfiguredType.HasValue)
                        {
                            (d as IBootloaderConfiguredType).FetchBootloaderConfiguredType();
                            needFetch = true;
                        }
                    }

                    // Reached only when every value checked above was already present at the start
                    // of this pass.
                    if (!needFetch)
                    {
                        d.IsConfigurationFetched = true;
                        // Clears the retry count and takes the device off the shared error list if
                        // an earlier run of incomplete passes had put it there.
                        d.ConfigurationFetchCounter = 0;
                        if (VPClient.Devices.ErrorDevices.Contains(d))
                        {
                            VPClient.Devices.RemoveErrorDevice(d);
                        }
                    }
                    else if (needFetch)
                    {
                        // Example: counting from zero, the counter reads 0 on the first incomplete
                        // pass and 61 on the 62nd, the first value above 60; at the default rate
                        // that is about two minutes. The Contains check keeps the device from
                        // being added twice while the counter keeps rising.
                        if (d.ConfigurationFetchCounter > Retries && !VPClient.Devices.ErrorDevices.Contains(d))
                        {
                            Trace.WriteLine("Error for " + d.IP);
                            VPClient.Devices.AddErrorDevice(d);
                        }
                        d.ConfigurationFetchCounter++;
                    }
                }
                // One sleep per pass over all pending devices, not per device, so the actual
                // interval also includes the time the fetch calls take.
                Thread.Sleep((int)((1 / Rate) * 1000));
            }
            // Reached only after Stop has set KillWorker and the current pass and its sleep have
            // finished.
            Trace.WriteLine("Device configuration updater ended");
        }
    }
}
