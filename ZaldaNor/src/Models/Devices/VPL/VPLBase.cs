/*
 * Keeps a local, event-raising mirror of one VPL device's settings and sends it commands through
 * the VPClient writer. Fetch methods push get requests, and Reader_packageReceived later matches
 * each response from this device's IP to a property, whose setter raises that property's event.
 * Most set methods push the change with an ack callback and update the local value at once,
 * without waiting for the device. UpdateConfigurationState listens to those events and turns
 * IsConfigurationFetched on once all required values are known. Pixel overrides either repeat one
 * RGB triple or convert a CIE chromaticity through per-LED matrices built from the device's color
 * calibration data, and a firmware update starts by forcing the device into its bootloader.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ZaldaNor.Controllers.ControllerModels;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Models.Interfaces.Configurations;
using ZaldaNor.Packages;
using ZaldaNor.Packages.Request;
using ZaldaNor.Packages.Request.CommandRequest;
using ZaldaNor.Packages.Response;
using ZaldaNor.Packages.Response.CommandResponses;
using ZaldaNor.Packages.Response.GetConfigurationInfoResponses;
using ZaldaNor.Packages.Response.GetConfigurationResponses;

namespace ZaldaNor.Models.Devices.VPL
{
    /// <summary>
    /// Base class for VPL devices
    /// </summary>
    public abstract class VPLBase: VPDevice, IResetDeviceCommand, IErrorDeviceCommand, IOverridePixelDataCommand,
    IMuteCommand, IMacsOnSecondaryPortCommand, IGetBootloaderVersionCommand, IColorCalibrationDataCommand, IRelayDataCommand,
    IGetInternalStatusDataCommand, IOverridePixelDataCie1931Command, ISaveModifiedIPCommand, ISetFactoryDefaultCommand,
    IModeConfiguration, IFrequencyConfiguration, IDmxUniverseConfiguration, IIpAddresConfiguration, ILongNameConfiguration,
    IMacAddressConfiguration, ISerialConfiguration, IShortNameConfiguration, IDmxAddressConfiguration, IFlipConfiguration,
    IBlackoutBootloaderConfiguration, IColorCalibrationModeConfiguration, IVLedConfiguration, IDeviceTypeConfiguration, IMergeMethodConfiguration, IUpdateFirmware
    {
        #region Abstract Parameters

        /// <summary>
        /// The number of leds on the device
        /// </summary>
        public abstract int LedCount { get; }
        #endregion

        /// <summary>
        /// Backing flag for IsConfigurationFetched. It starts false and is written only by
        /// UpdateConfigurationState through the internal setter.
        /// </summary>
        private bool _isConfigurationFetched;
        /// <summary>
        /// Lates configuration fetched event
        /// </summary>
        public override event Action ConfigurationFetchedUpdated;

        /// <summary>
        /// Returns if configuration has been fetched
        /// </summary>
        [JsonIgnore]
        public override bool IsConfigurationFetched
        {
            get => _isConfigurationFetched;
            // Raises ConfigurationFetchedUpdated only when the value actually changes. Repeated
            // recomputations that reach the same answer therefore stay silent, even though
            // UpdateConfigurationState runs on every configuration event.
            internal set
            {
                if (_isConfigurationFetched != value)
                {
                    _isConfigurationFetched = value;
                    ConfigurationFetchedUpdated?.Invoke();
                }
            }
        }

        /// <summary>
        /// Recomputes IsConfigurationFetched from the cached properties. The nested checks need
        /// mode and frequency (both the available list and the current value), DMX address,
        /// universe, configured IP, long name, MAC, serial, short name, secondary-port MACs, flip,
        /// blackout bootloader, color calibration mode and list, and bootloader version all to be
        /// non-null. Any missing value sets the flag to false. It is wired to the property events
        /// in AddConfigurationEventListners, so it reruns after each response. Reading CurrentMode
        /// or CurrentColorCalibrationMode here can itself set that property and re-enter this
        /// method through its event.
        /// </summary>
        private void UpdateConfigurationState()
        {
            if(AvailableModeConfigurations != null && CurrentMode != null
                && AvailableFrequencyConfigurations != null && CurrentFrequency != null)
            {
                if(DmxAddress != null)
                {
                    if(DmxUniverse != null && CurrentConfiguredIp != null && LongName != null
                        && CurrentMacAddress != null && ConfiguredSerialNumber != null
                        && ShortName != null && MacsOnSecoundaryPort != null)
                    {
                        if(Flip != null)
                        {
                            if(BlackoutBootloader != null && CurrentColorCalibrationMode != null && AvailableColorCalibrationConfigurations != null)
                            {
                                if(BootloaderVersion != null)
                                {
                                    // The required set depends on ProtocolVersion, which comes
                                    // from the base class. Protocol 0 is complete once the checks
                                    // above pass. Protocol 1 also needs the merge method list and
                                    // current merge method.
                                    switch (ProtocolVersion)
                                    {
                                        case 0:
                                            IsConfigurationFetched = true;
                                            break;
                                        case 1:
                                            // For protocol 1, a device that has not yet answered
                                            // the merge method requests stays not fetched, even
                                            // when every other value is present.
                                            if (AvailableMergeMethodConfigurations != null && CurrentMergeMethod != null)
                                                IsConfigurationFetched = true;
                                            else
                                                IsConfigurationFetched = false;
                                            break;
                                    }
                                }
                                else
                                    IsConfigurationFetched = false;
                            }
                            else
                                IsConfigurationFetched = false;
                        }
                        else
                            IsConfigurationFetched = false;
                    }
                    else
                        IsConfigurationFetched = false;
                }
                else
                    IsConfigurationFetched = false;
            }
            else
                IsConfigurationFetched = false;
        }

        /// <summary>
        /// Builds the device from a search response, taking its source address and device type id
        /// for the base class. The update status starts at None so firmware UI has a defined state
        /// before any update is attempted.
        /// </summary>
        internal VPLBase(VPSearchResponse resp) : base(resp.From, resp.DeviceTypeId)
        {
            UpdateStatus = FirmwareUpdateStatus.None;
            // Subscribes to every package the reader receives. Reader_packageReceived filters by
            // this device's IP, and Dispose removes this handler again.
            VPClient.Reader.packageReceived += Reader_packageReceived;
            // Must run in the constructor so that no response can arrive before
            // UpdateConfigurationState is listening for the property events.
            AddConfigurationEventListners();
        }


        /// <summary>
        /// Last warning count seen in a package header from this device. It starts at 0, so the
        /// first package carrying a non-zero count triggers an error fetch.
        /// </summary>
        byte lstWarningCnt = 0;

        /// <summary>
        /// Central response handler. It runs for every received package from any sender and acts
        /// only on packages whose From equals this device's IP. First it compares the header
        /// warning count, then it dispatches on the concrete response type and stores the payload
        /// in the matching property. Each property setter raises its own event, which drives
        /// UpdateConfigurationState and any UI listeners.
        /// </summary>
        private void Reader_packageReceived(VPPackage obj)
        {
            // Any change in the header warning count, up or down, refetches the error list.
            // Example: counts 0, 2, 2, 1 trigger fetches at 2 and at 1 only. The new count is
            // stored before the request is pushed.
            if (obj.Header.WarningsCnt != lstWarningCnt && obj.From.Equals(IP))
            {
                lstWarningCnt = obj.Header.WarningsCnt;
                FetchCurrentErrors();
            }


            // The else-if chain means at most one property is updated per package. The warning
            // check above runs independently, so a configuration response can also trigger an
            // error fetch.
            if (obj is VPGetConfigurationInfoModeResponse && obj.From.Equals(IP))
            {
                AvailableModeConfigurations = (obj as VPGetConfigurationInfoModeResponse).Configurations;
                AvailableModesUpdated?.Invoke();
            }
            else if (obj is VPGetConfigurationInfoFrequencyResponse && obj.From.Equals(IP))
            {
                AvailableFrequencyConfigurations = (obj as VPGetConfigurationInfoFrequencyResponse).Configurations;
            }
            else if (obj is VPGetConfigurationFrequencyResponse && obj.From.Equals(IP))
            {
                // Only the index is kept. The CurrentFrequency getter resolves it against
                // AvailableFrequencyConfigurations, so the full object appears only once the
                // available list has arrived as well.
                CurrentFrequency = new FrequencyConfiguration()
                {
                    Index = (obj as VPGetConfigurationFrequencyResponse).Index
                };
            }
            else if (obj is VPGetConfigurationModeResponse && obj.From.Equals(IP))
            {
                // Same index-only storage as frequency. If the index is missing from the available
                // modes, the CurrentMode getter falls back to the first mode.
                CurrentMode = new ModeConfiguration()
                {
                    Index = (obj as VPGetConfigurationModeResponse).Index
                };
            }
            else if (obj is VPGetConfigurationDmxUniverseResponse && obj.From.Equals(IP))
            {
                DmxUniverse = (obj as VPGetConfigurationDmxUniverseResponse).DmxUniverse;
            }
            else if (obj is VPGetConfigurationIPAddressResponse && obj.From.Equals(IP))
            {
                CurrentConfiguredIp = (obj as VPGetConfigurationIPAddressResponse).IpAddress;
            }
            else if (obj is VPGetConfigurationLongNameResponse && obj.From.Equals(IP))
            {
                LongName = (obj as VPGetConfigurationLongNameResponse).LongName;
            }
            else if (obj is VPGetConfigurationMacAddressResponse && obj.From.Equals(IP))
            {
                CurrentMacAddress = (obj as VPGetConfigurationMacAddressResponse).MacAddress;
            }
            else if (obj is VPGetConfigurationSerialResponse && obj.From.Equals(IP))
            {
                ConfiguredSerialNumber = (obj as VPGetConfigurationSerialResponse).Serial;
            }
            else if (obj is VPGetConfigurationShortNameResponse && obj.From.Equals(IP))
            {
                ShortName = (obj as VPGetConfigurationShortNameResponse).ShortName;
            }
            else if (obj is VPGetConfigurationDmxAddressResponse && obj.From.Equals(IP))
            {
                // Setting DmxAddress here overwrites any optimistic value left by SetDmxAddress
                // with what the device reports.
                DmxAddress = (obj as VPGetConfigurationDmxAddressResponse).DmxAddress;
            }
            else if (obj is VPCommandErrosResponse && obj.From.Equals(IP))
            {
                // Replaces the whole error list with the device's answer to a CT_GET_ERRORS
                // request, raising ErrorsUpdated.
                Errors = (obj as VPCommandErrosResponse).Errors;
            }
            else if (obj is VPCommandGetMacsOnSecoundPortResponse && obj.From.Equals(IP))
            {
                // Answers to FetchKnownMacs, ClearCache and ClearSTPCache all arrive as this
                // response type and replace the same list.
                MacsOnSecoundaryPort = (obj as VPCommandGetMacsOnSecoundPortResponse).Addresses;
            }
            else if (obj is VPGetConfigurationFlipResponse && obj.From.Equals(IP))
            {
                Flip = (obj as VPGetConfigurationFlipResponse).Flip;
            }
            else if (obj is VpGetConfigurationBlackoutBootloaderResponse && obj.From.Equals(IP))
            {
                BlackoutBootloader = (obj as VpGetConfigurationBlackoutBootloaderResponse).BlackoutBootloader;
            }
            else if (obj is VPGetConfigurationInfoColorCalibrationModeResponse && obj.From.Equals(IP))
            {
                AvailableColorCalibrationConfigurations = (obj as VPGetConfigurationInfoColorCalibrationModeResponse).Configurations;
            }
            else if (obj is VPGetConfigurationColorCalibrationModeResponse && obj.From.Equals(IP))
            {
                CurrentColorCalibrationMode = new ColorCalibrationConfiguration()
                {
                    Index = (obj as VPGetConfigurationColorCalibrationModeResponse).Index
                };
            }
            else if(obj is VPCommandGetBootloaderVersionResponse && obj.From.Equals(IP))
            {
                // Major and minor are stored together as one nullable tuple. BootloaderVersion is
                // non-null only after a response, which UpdateConfigurationState requires.
                BootloaderVersion = ((obj as VPCommandGetBootloaderVersionResponse).Major, (obj as VPCommandGetBootloaderVersionResponse).Minor);
            }
            else if(obj is VPGetConfigurationVLedResponse && obj.From.Equals(IP))
            {
                VLed = (obj as VPGetConfigurationVLedResponse).VLED;
            }
            else if(obj is VPGetConfigurationDeviceTypeResponse && obj.From.Equals(IP))
            {
                // A response without an index is treated as device type index 1 rather than
                // leaving the current type unset.
                if((obj as VPGetConfigurationDeviceTypeResponse).Index != null)
                    CurrentDeviceType = new DeviceTypeConfiguration()
                    {
                        Index = (obj as VPGetConfigurationDeviceTypeResponse).Index.Value
                    };
                else
                {
                    CurrentDeviceType = new DeviceTypeConfiguration()
                    {
                        Index = 1
                    };
                }
                    
            }
            else if(obj is VPGetConfigurationInfoDeviceTypeResponse && obj.From.Equals(IP))
            {
                // The available device types and the current device type are not among the events
                // wired to UpdateConfigurationState, so they do not affect IsConfigurationFetched.
                AvailableDeviceTypeConfigurations = (obj as VPGetConfigurationInfoDeviceTypeResponse).Configurations;
            }
            else if (obj is VPGetConfigurationInfoResponseMergeMethods && obj.From.Equals(IP))
            {
                AvailableMergeMethodConfigurations = (obj as VPGetConfigurationInfoResponseMergeMethods).Configurations;
            }
            else if (obj is VPGetConfigurationMergeMethodResponse && obj.From.Equals(IP))
            {
                CurrentMergeMethod = new MergeMethodConfiguration()
                {
                    Index = (obj as VPGetConfigurationMergeMethodResponse).Index
                };
            }
        }

        /// <summary>
        /// Hooks UpdateConfigurationState to each property event whose value it checks, so every
        /// response or local set recomputes the fetched state. Dispose must remove exactly the same
        /// subscriptions, in matching number, to release the handler.
        /// </summary>
        private void AddConfigurationEventListners()
        {
            this.AvailableModesUpdated += UpdateConfigurationState;
            this.CurrentModeUpdated += UpdateConfigurationState;
            this.AvailableFrequenciesUpdated += UpdateConfigurationState;
            this.CurrentFrequencyUpdated += UpdateConfigurationState;
            this.DmxAddressUpdated += UpdateConfigurationState;
            this.DmxUniverseUpdated += UpdateConfigurationState;
            this.ConfiguredIpUpdated += UpdateConfigurationState;
            this.LongNameUpdated += UpdateConfigurationState;
            this.MacAddressUpdated += UpdateConfigurationState;
            this.SerialNumberUpdated += UpdateConfigurationState;
            this.ShortNameUpdated += UpdateConfigurationState;
            this.MacsOnSecoundaryPortUpdated += UpdateConfigurationState;
            this.BlackoutBootloaderUpdated += UpdateConfigurationState;
            this.FlipUpdated += UpdateConfigurationState;
            this.AvailableColorCalibrationModesUpdated += UpdateConfigurationState;
            this.CurrentColorCalibrationModeUpdated += UpdateConfigurationState;
            this.BlackoutBootloaderUpdated += UpdateConfigurationState;
            this.BootloaderVersionUpdated += UpdateConfigurationState;
            this.AvailableMergeMethodsUpdated += UpdateConfigurationState;
            this.CurrentMergeMethodUpdated += UpdateConfigurationState;
        }

        /// <summary>
        /// Calls the base Dispose first, then detaches every configuration listener added in
        /// AddConfigurationEventListners.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.AvailableModesUpdated -= UpdateConfigurationState;
            this.CurrentModeUpdated -= UpdateConfigurationState;
            this.AvailableFrequenciesUpdated -= UpdateConfigurationState;
            this.CurrentFrequencyUpdated -= UpdateConfigurationState;
            this.DmxAddressUpdated -= UpdateConfigurationState;
            this.DmxUniverseUpdated -= UpdateConfigurationState;
            this.ConfiguredIpUpdated -= UpdateConfigurationState;
            this.LongNameUpdated -= UpdateConfigurationState;
            this.MacAddressUpdated -= UpdateConfigurationState;
            this.SerialNumberUpdated -= UpdateConfigurationState;
            this.ShortNameUpdated -= UpdateConfigurationState;
            this.MacsOnSecoundaryPortUpdated -= UpdateConfigurationState;
            this.BlackoutBootloaderUpdated -= UpdateConfigurationState;
            this.FlipUpdated -= UpdateConfigurationState;
            this.AvailableColorCalibrationModesUpdated -= UpdateConfigurationState;
            this.CurrentColorCalibrationModeUpdated -= UpdateConfigurationState;
            this.BlackoutBootloaderUpdated -= UpdateConfigurationState;
            this.BootloaderVersionUpdated -= UpdateConfigurationState;
            this.AvailableMergeMethodsUpdated -= UpdateConfigurationState;
            this.CurrentMergeMethodUpdated -= UpdateConfigurationState;

            // Detaching from the reader stops this instance from receiving packages and lets the
            // reader drop its reference to it.
            VPClient.Reader.packageReceived -= Reader_packageReceived;
        }

        /// <summary>
        /// Fetches all the active errors on the device
        /// </summary>
        public void FetchCurrentErrors()
        {
            // Sends a CT_GET_ERRORS command without waiting. The answer is handled asynchronously
            // in Reader_packageReceived, which replaces Errors.
            VPCommandRequest req = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_GET_ERRORS);
            VPClient.Writer.PushPackage(req);
        }

        /// <summary>
        /// The current errors the device has
        /// </summary>
        [JsonIgnore]
        private List<ErrorClass> _errors = new List<ErrorClass>();

        /// <summary>
        /// Latest Error Event
        /// </summary>
        public event Action ErrorsUpdated;

        /// <summary>
        /// The current errors the device has
        /// </summary>
        [JsonIgnore]
        public List<ErrorClass> Errors 
        { 
            get { return _errors; } 
            set 
            { 
                // Raises ErrorsUpdated on every assignment, even when the same list is assigned
                // again.
                _errors = value;
                ErrorsUpdated?.Invoke();
            } 
        }

        /// <summary>
        /// Clears current cached errors
        /// </summary>
        public void ClearErrors()
        {
            // Clears only the local copy. No request is sent, so the next error response or
            // warning-count change repopulates it from the device.
            Errors = new List<ErrorClass>();
        }

        /// <summary>
        /// Gets all the macs known from this device
        /// </summary>
        public void FetchKnownMacs()
        {
            // Requests the secondary-port MAC list in Cached mode. The result lands in
            // MacsOnSecoundaryPort through Reader_packageReceived.
            VPCommand_GetMacsOnSecondPort req = new VPCommand_GetMacsOnSecondPort(IP, VPCommand_GetMacsOnSecondPort.GetMacsOnSecondPort_CacheMode.Cached);
            VPClient.Writer.PushPackage(req);
        }

        public void ClearCache()
        {
            // Same command as FetchKnownMacs but in GetSPT mode. It sends a request and nothing is
            // cleared locally.
            VPCommand_GetMacsOnSecondPort req = new VPCommand_GetMacsOnSecondPort(IP, VPCommand_GetMacsOnSecondPort.GetMacsOnSecondPort_CacheMode.GetSPT);
            VPClient.Writer.PushPackage(req);
        }

        public void ClearSTPCache()
        {
            // Same command in ClearAndGetSpt mode. The reply again replaces MacsOnSecoundaryPort.
            VPCommand_GetMacsOnSecondPort req = new VPCommand_GetMacsOnSecondPort(IP, VPCommand_GetMacsOnSecondPort.GetMacsOnSecondPort_CacheMode.ClearAndGetSpt);
            VPClient.Writer.PushPackage(req);
        }

        /// <summary>
        /// Null until the first MAC response. UpdateConfigurationState treats null as not yet
        /// fetched, while an empty list counts as fetched.
        /// </summary>
        private List<MAC_Address> _macs = null;

        /// <summary>
        /// Last Mac query result event
        /// </summary>
        public event Action MacsOnSecoundaryPortUpdated;

        /// <summary>
        /// Last Mac query result
        /// </summary>
        [JsonIgnore]
        public List<MAC_Address> MacsOnSecoundaryPort
        {
            get => _macs;
            set
            {
                _macs = value;
                MacsOnSecoundaryPortUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Local state for the plain RGB override. The device sees it only through
        /// SendOverridePixelData, which each of the three setters calls.
        /// </summary>
        bool _isOverridePixelDataEnabled = false;
        (ushort R, ushort G, ushort B) _overridePixelData = (0, 0, 0);
        OverridePixelDataMode _overridePixelDataMode = OverridePixelDataMode.Raw;

        /// <summary>
        /// Override pixel data event
        /// </summary>
        public event Action OverridePixelDataUpdated;

        /// <summary>
        /// Override Pixel Data Enabled
        /// </summary>
        public bool IsOverridePixelDataEnabled
        {
            get => _isOverridePixelDataEnabled;
            set
            {
                // Each setter stores, notifies, then sends immediately. Changing color, mode and
                // enabled flag one after another therefore pushes three separate packages, each
                // with the state as it stands at that moment.
                _isOverridePixelDataEnabled = value;
                OverridePixelDataUpdated?.Invoke();
                SendOverridePixelData();
            }
        }

        /// <summary>
        /// Override pixel data
        /// </summary>
        public (ushort R, ushort G, ushort B) OverridePixelData
        {
            get => _overridePixelData;
            set
            {
                _overridePixelData = value;
                OverridePixelDataUpdated?.Invoke();
                SendOverridePixelData();
            }
        }

        /// <summary>
        /// Override pixel data mode
        /// </summary>
        public OverridePixelDataMode OverridePixelDataMode
        {
            get => _overridePixelDataMode;
            set
            {
                _overridePixelDataMode = value;
                OverridePixelDataUpdated?.Invoke();
                SendOverridePixelData();
            }
        }

        /// <summary>
        /// Sends override of pixel data
        /// </summary>
        public void SendOverridePixelData()
        {
            // Builds a payload that repeats the current RGB triple 64 times, giving 192 values,
            // and sends it with the enabled flag and mode. Example: color (100, 0, 50) yields 100,
            // 0, 50, 100, 0, 50 and so on. The count is fixed at 64 and does not depend on
            // LedCount.
            var data = new List<ushort>();
            for (int i = 0; i < 64; i++)
            {
                data.Add(OverridePixelData.R);
                data.Add(OverridePixelData.G);
                data.Add(OverridePixelData.B);
            }

            // The enabled flag travels with the data, so disabling the override still sends the
            // last color along with a false flag.
            VPCommand_OverridePixelDataRequest ovd = new VPCommand_OverridePixelDataRequest(IP, IsOverridePixelDataEnabled, OverridePixelDataMode, 3, data);
            VPClient.Writer.PushPackage(ovd);
        }

        (byte, byte)? _bootloaderVersion = null;

        /// <summary>
        /// Boot loader version event
        /// </summary>
        public event Action BootloaderVersionUpdated;

        /// <summary>
        /// Boot loader version
        /// </summary>
        [JsonIgnore]
        public (byte Major, byte Minor)? BootloaderVersion
        {
            get => _bootloaderVersion;
            set
            {
                _bootloaderVersion = value;
                BootloaderVersionUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Fetches boot loader version
        /// </summary>
        public void FetchBootloaderVersion()
        {
            // Fire-and-forget request. The reply sets BootloaderVersion in Reader_packageReceived.
            VPCommandRequest req = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_GET_BOOTLOADER_VERSION);
            VPClient.Writer.PushPackage(req);
        }

        /// <summary>
        /// Resets the device
        /// </summary>
        public void Reset()
        {
            // Sends a CT_REBOOT command with no ack or wait.
            VPCommandRequest req = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_REBOOT);
            VPClient.Writer.PushPackage(req);
        }

        /// <summary>
        /// Mutes the device
        /// </summary>
        /// <param name="mute">Mute command</param>
        /// <param name="muteToken">Unmute</param>
        public void Mute(bool mute, ushort muteToken)
        {
            // The bool becomes byte 1 for mute and 0 for unmute, sent with the caller's token.
            VPCommand_MuteRequest req = new VPCommand_MuteRequest(IP, (mute) ? (byte)1 : (byte)0, muteToken);
            VPClient.Writer.PushPackage(req);
        }

        /// <summary>
        /// Fetches color calibration data
        /// </summary>
        /// <returns>Calibration data if valid</returns>
        public async Task<ColorCalibrationData> FetchColorCalibrationData()
        {
            // Reads calibration data in steps, each awaited with a 500 ms timeout. The first
            // request fetches the metadata. Then one request per board fetches that board's
            // calibration sets, with boards numbered 1 to LedCount/16. The board lists are
            // returned in request order and feed GenerateCorrectionMatrix.
            ColorCalibrationData returnData = new ColorCalibrationData();

            var response = await VPClient.Writer.PushPackageAndWaitForResponse(new VPCommand_GetColorCalibrationData(IP, VPCommand_GetColorCalibrationData.ColorCalibrationGetType.MetaData), TimeSpan.FromMilliseconds(500));

            returnData.MetaData = new ColorCalibrationMeta()
            {
                Day = (response as VPCommandGetColorCalibrationDataRespone).Meta.Day,
                Month = (response as VPCommandGetColorCalibrationDataRespone).Meta.Month,
                Year = (response as VPCommandGetColorCalibrationDataRespone).Meta.Year,
                Location = (response as VPCommandGetColorCalibrationDataRespone).Meta.Location,
            };

            returnData.ColorData = new List<List<ColorCalibrationSet>>();

            // Integer division sets the board count. Example: LedCount 64 gives boards 1 to 4, and
            // LedCount 20 gives only board 1.
            for(int i = 1; i <= LedCount/16; i++)
            {
                // The loop counter is cast to the request type, so board numbers follow MetaData
                // in that enum's numbering.
                var innerResponse = await VPClient.Writer.PushPackageAndWaitForResponse(new VPCommand_GetColorCalibrationData(IP, (VPCommand_GetColorCalibrationData.ColorCalibrationGetType)i), TimeSpan.FromMilliseconds(500));

                // Each entry is copied into a ColorCalibrationSet with X, Y, Z and temperature.
                // GenerateCorrectionMatrix reads these in groups of three per LED.
                var data = (innerResponse as VPCommandGetColorCalibrationDataRespone).BoardData.Data.Select(o => new ColorCalibrationSet()
                {
                    X = o.X,
                    Y = o.Y,
                    Z = o.Z,
                    Temperature = o.Temperature
                }).ToList();

                returnData.ColorData.Add(data);
            }
            return returnData;
        }

        /// <summary>
        /// Sets the color calibration data to the device
        /// </summary>
        /// <param name="data">The data to set</param>
        /// <returns>If the set was a success</returns>
        public async Task<bool> SetColorCalibrationData(ColorCalibrationData data)
        {
            // Writes the metadata and then each board, using a 5000 ms timeout and 10 retries per
            // request. Each request adds one entry to results, with no answer counting as false.
            // The method returns true only if no entry is false. Example: LedCount 32 produces 3
            // results, and one failed board makes the whole call return false.
            List<bool> results = new List<bool>();
            var response = await VPClient.Writer.PushPackageAndWaitForResponseWithRetries(new VPCommand_SetColorCalibrationData(IP, VPCommand_SetColorCalibrationData.ColorCalibrationSetType.MetaData, data), TimeSpan.FromMilliseconds(5000), 10);

            if (response == null) results.Add(false);
            else results.Add((response as VPCommandSetColorCalibrationDataResponse).Result);

            // Uses the same 1 to LedCount/16 board numbering as FetchColorCalibrationData, so the
            // same data object can round-trip.
            for (int i = 1; i <= LedCount / 16; i++)
            {
                var innerResponse = await VPClient.Writer.PushPackageAndWaitForResponseWithRetries(new VPCommand_SetColorCalibrationData(IP, (VPCommand_SetColorCalibrationData.ColorCalibrationSetType)i, data), TimeSpan.FromMilliseconds(5000), 10);

                if (innerResponse == null) results.Add(false);
                else results.Add((innerResponse as VPCommandSetColorCalibrationDataResponse).Result);
            }

            return results.Where(o => !o).Count() == 0;
        }

        /// <summary>
        /// Relays data to another devices
        /// </summary>
        /// <param name="destMac">Destination Mac Address</param>
        /// <param name="destIp">Destination Ip Address</param>
        /// <param name="data">The data to relay</param>
        public void RelayData(PhysicalAddress destMac, IPAddress destIp, byte[] data)
        {
            // Fire-and-forget: the relay request goes to this device, and the destination MAC and
            // IP are carried in the payload.
            VPCommand_RelayDataRequest req = new VPCommand_RelayDataRequest(IP, destMac, destIp, data);
            VPClient.Writer.PushPackage(req);
        }

        /// <summary>
        /// Maps internal status ids to display names for GetInternalStatusDatas. There are four
        /// entries, ids 0 to 3.
        /// </summary>
        List<(int Id, string Name)> InternalDataIds = new List<(int Id, string Name)>()
        {
            (0, "HallSensor"),
            (1, "PSUError"),
            (2, "Derating"),
            (3, "SMI Error")
        };

        /// <summary>
        /// Fetches the internal status data
        /// </summary>
        /// <returns>List of data if valid</returns>
        public async Task<List<InternalStatusData>> GetInternalStatusDatas()
        {
            // Returns an empty list when the device does not answer after 5 tries of 500 ms.
            // Otherwise it returns one item per reported entry, in the device's order.
            List<InternalStatusData> returnData = new List<InternalStatusData>();
            var response = await VPClient.Writer.PushPackageAndWaitForResponseWithRetries(new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_GET_INTERNAL_STATUS_DATA), TimeSpan.FromMilliseconds(500), 5);
            if(response != null)
            {
                foreach((int Id, float Data) in (response as VPCommandGetInternalStatusData_Response).Entries)
                {
                    returnData.Add(new InternalStatusData()
                    {
                        Id = (ushort)Id,
                        Name = InternalDataIds.Where(o => o.Id == Id).First().Name,
                        Data = Data
                    });
                }
            }
            return returnData;
        }

        /// <summary>
        /// CIE override state. The defaults are chromaticity (0.31271, 0.32902) at brightness 50,
        /// the value that SendOverrideCiePixelData scales the brightest channel by as a percentage.
        /// </summary>
        bool _isCieOverridePixelDataEnabled = false;
        (float X, float Y, float Brightness) _overrideCiePixelData = (0.31271f, 0.32902f, 50);
        
        /// <summary>
        /// If the cie override pixel data is enabled
        /// </summary>
        public bool IsCieOverridePixelDataEnabled
        {
            get => _isCieOverridePixelDataEnabled;
            set
            {
                // Unlike the RGB override setters, these raise no event. They only resend the CIE
                // payload, which may first block while the correction matrices are built.
                _isCieOverridePixelDataEnabled = value;
                SendOverrideCiePixelData();
            }
        }

        /// <summary>
        /// The override pixel data for CIE
        /// </summary>
        public (float X, float Y, float Brightness) OverrideCiePixelData
        {
            get => _overrideCiePixelData;
            set
            {
                _overrideCiePixelData = value;
                SendOverrideCiePixelData();
            }
        }

        /// <summary>
        /// One inverse RGB-to-XYZ matrix per LED, in calibration order. It stays null until the
        /// first CIE send builds it, and the stored list is reused after that.
        /// </summary>
        private List<Matrix<double>> CorrectionsMatrix = null;

        /// <summary>
        /// For each board and each of its 16 keypoints, it reads three consecutive calibration sets
        /// as the XYZ of the three channels. From their chromaticities and the chromaticity of
        /// their sum as white, it builds a channel-to-XYZ matrix and inverts it. A board list
        /// therefore needs at least 48 sets, and the result holds 16 matrices per board, which
        /// matches LedCount when LedCount is a multiple of 16.
        /// </summary>
        private async Task GenerateCorrectionMatrix()
        {
            // Filled in a local list and published only when complete, so the override updater,
            // which may send at the same time, never reads a partial list.
            var matrices = new List<Matrix<double>>();
            var ColorCalibration = await this.FetchColorCalibrationData();
            foreach(var Group in ColorCalibration.ColorData)
            {
                // Each keypoint index i uses sets 3i, 3i+1 and 3i+2. Example: keypoint 2 reads
                // sets 6, 7 and 8 of the board.
                var keypoints = Enumerable.Range(0, 16);
                foreach(var i in keypoints)
                {
                    //CIEXYZ chromaticity
                    var c0 = (Group[i * 3].X, Group[i * 3].Y, Group[i * 3].Z);
                    var c1 = (Group[i * 3 + 1].X, Group[i * 3 + 1].Y, Group[i * 3 + 1].Z);
                    var c2 = (Group[i * 3 + 2].X, Group[i * 3 + 2].Y, Group[i * 3 + 2].Z);

                    // S is X+Y+Z of one channel. Dividing by it gives that channel's chromaticity
                    // x and y, and z is taken as 1-x-y in the matrix below.
                    var S0 = c0.Item1 + c0.Item2 + c0.Item3;
                    var S1 = c1.Item1 + c1.Item2 + c1.Item3;
                    var S2 = c2.Item1 + c2.Item2 + c2.Item3;

                    var P0 = ((double)(c0.Item1 / S0), (double)(c0.Item2 / S0));
                    var P1 = ((double)(c1.Item1 / S1), (double)(c1.Item2 / S1));
                    var P2 = ((double)(c2.Item1 / S2), (double)(c2.Item2 / S2));

                    // Columns of M are the chromaticities (x, y, z) of the three channels, each
                    // normalized so that x+y+z = 1.
                    var M = DenseMatrix.OfArray(new double[,]
                    {
                        {P0.Item1, P1.Item1, P2.Item1 },
                        {P0.Item2, P1.Item2, P2.Item2 },
                        {1 - P0.Item1 - P0.Item2, 1 - P1.Item1 - P1.Item2, 1 - P2.Item1 - P2.Item2 }
                    });

                    // The white point is the chromaticity of the sum of the three channels' XYZ
                    // values, and its z is again 1-x-y.
                    var WhiteXYZ = DenseVector.OfArray(new double[]
                    {
                        (c0.Item1 + c1.Item1 + c2.Item1) / (S0 + S1 + S2),
                        (c0.Item2 + c1.Item2 + c2.Item2) / (S0 + S1 + S2),
                        1 - (c0.Item1 + c1.Item1 + c2.Item1) / (S0 + S1 + S2) - (c0.Item2 + c1.Item2 + c2.Item2) / (S0 + S1 + S2)
                    });

                    // Scaling white so that its Y equals 1 sets the luminance reference for the
                    // channel scale factors.
                    var White = (1 / WhiteXYZ[1]) * WhiteXYZ;
                    // Solving M·S = White gives how strongly each channel must be driven so that
                    // all three together produce that white.
                    var S = M.Inverse().Multiply(White);

                    // N = M·diag(S) maps channel drive levels to XYZ. Its inverse, stored below,
                    // maps a target XYZ back to channel levels.
                    var N = M * DenseMatrix.OfArray(new double[,]
                    {
                        { S[0], 0, 0 },
                        { 0, S[1], 0 },
                        { 0, 0, S[2] },
                    });

                    // One matrix is appended per keypoint, in board order and then keypoint order,
                    // which SendOverrideCiePixelData indexes per LED.
                    matrices.Add(N.Inverse());
                }
            }

            // Published only after every board and keypoint has been processed.
            CorrectionsMatrix = matrices;
        }

        /// <summary>
        /// Sends an override of the color using cie
        /// </summary>
        public void SendOverrideCiePixelData()
        {
            // The first CIE send builds the matrices synchronously. Task.Run moves the async
            // calibration fetch off the caller, and Wait blocks until it finishes, which can take
            // at least one 500 ms round trip per board plus the metadata.
            if(CorrectionsMatrix == null)
            {
                var t = Task.Run(async () =>
                {
                    await this.GenerateCorrectionMatrix();
                });

                t.Wait();
            }

            // The target vector is the chromaticity itself, (x, y, 1-x-y). It is not rescaled,
            // because brightness is applied later by normalizing the largest channel.
            var x = OverrideCiePixelData.X;
            var y = OverrideCiePixelData.Y;
            var z = 1-OverrideCiePixelData.X - OverrideCiePixelData.Y;

            var XYZ = DenseVector.OfArray(new double[] { x, y, z });

            List<ushort> Data = new List<ushort>();
            // Builds one RGB triple per LED, so the payload holds 3 × LedCount values, unlike the
            // fixed 64 triples of the plain override.
            for(int i = 0; i < LedCount; i++)
            {
                // Matrices are used in reverse, so LED i takes matrix LedCount-1-i. The result is
                // multiplied by 0xFFFF to move into the 16-bit output range before normalization.
                var RGB = (CorrectionsMatrix[(LedCount - i - 1)] * XYZ) * 0xFFFF;
                // Channels that come out negative, meaning the color lies outside what the three
                // channels can make, are clipped to 0 before the peak is found.
                if (RGB[0] < 0)
                    RGB[0] = 0;
                if (RGB[1] < 0)
                    RGB[1] = 0;
                if (RGB[2] < 0)
                    RGB[2] = 0;

                // mul scales the largest channel to 0xFFFF × Brightness/100. Example: RGB (30000,
                // 15000, 0) at brightness 50 gives mul ≈ 1.09225, so r = 32767, g = 16383 and b =
                // 0.
                float mul = 1;

                // The three checks pick the largest channel. On a tie, a later check overwrites
                // mul, but with the same peak value the result is identical.
                if (RGB[2] >= RGB[0] && RGB[2] >= RGB[1])
                {
                    mul = (float)((0XFFFF / RGB[2]) * OverrideCiePixelData.Brightness / 100);
                }
                if (RGB[0] >= RGB[1] && RGB[0] >= RGB[2])
                {
                    mul = (float)((0XFFFF / RGB[0]) * OverrideCiePixelData.Brightness / 100);
                }
                if (RGB[1] >= RGB[0] && RGB[1] >= RGB[2])
                {
                    mul = (float)((0XFFFF / RGB[1]) * OverrideCiePixelData.Brightness / 100);
                }

                // The casts truncate toward zero. Since the peak maps to at most 0xFFFF when
                // Brightness ≤ 100, the values fit a ushort in that range.
                var r = (ushort)(RGB[0] * mul);
                var g = (ushort)(RGB[1] * mul);
                var b = (ushort)(RGB[2] * mul);

                Data.Add(r);
                Data.Add(g);
                Data.Add(b);
            }

            // Sent in Raw mode whatever OverridePixelDataMode holds, with the CIE enabled flag
            // rather than the RGB one.
            VPCommand_OverridePixelDataRequest ovd = new VPCommand_OverridePixelDataRequest(IP, IsCieOverridePixelDataEnabled, OverridePixelDataMode.Raw, 3, Data);
            VPClient.Writer.PushPackage(ovd);
        }

        /// <summary>
        /// Sets the ip address temporarily in the nodes runtime
        /// </summary>
        /// <param name="address">The address to set</param>
        public void SetIpAddressTemp(IPAddress address)
        {
            // Sends the runtime IP change and waits on a background task, with 5 tries of 500 ms.
            // The caller returns at once, and the callback-free result is acted on only when the
            // device reports OK.
            VPCommand_SaveModifiedIPRequest req = new VPCommand_SaveModifiedIPRequest(IP, address);
            var task = VPClient.Writer.PushPackageAndWaitForResponseWithRetries(req, TimeSpan.FromMilliseconds(500), 5);
            // No answer leaves the state as is. An OK status clears the modified IP marker through
            // ClearModifiedIP.
            Task.Run(() =>
            {
                task.Wait();
                if (task.Result == null)
                    return;
                if ((task.Result as VPCommandSaveModifiedIPResponse).IPSaved == VPCommandSaveModifiedIPResponse.Status.OK)
                {
                    ClearModifiedIP();
                }
            });
        }

        /// <summary>
        /// Clears temporarily set ip address state
        /// </summary>
        public void ClearModifiedIP()
        {
            // Clears the base class's ModifiedIP and raises ConfiguredIpUpdated, which also reruns
            // UpdateConfigurationState.
            ModifiedIP = null;
            ConfiguredIpUpdated?.Invoke();
        }

        /// <summary>
        /// Sets the mode to default
        /// </summary>
        public void SetFactoryDefault()
        {
            // Fire-and-forget request with no ack callback. Cached values are not refreshed here.
            VPCommand_SetFactoryDefault req = new VPCommand_SetFactoryDefault(IP);
            VPClient.Writer.PushPackage(req);
        }




        /// <summary>
        /// Null until the device answers FetchAvailableModes. CurrentMode cannot resolve to an
        /// object before then.
        /// </summary>
        List<ModeConfiguration> _availableModeConfigurations = null;
        /// <summary>
        /// Latest available modes event
        /// </summary>
        public event Action AvailableModesUpdated;
        /// <summary>
        /// Available modes
        /// </summary>
        [JsonIgnore]
        public List<ModeConfiguration> AvailableModeConfigurations
        {
            get => _availableModeConfigurations;
            set
            {
                _availableModeConfigurations = value;
                AvailableModesUpdated?.Invoke();
            }
        }


        byte? _currentMode = null;

        /// <summary>
        /// Latest Mode Configuration event
        /// </summary>
        public event Action CurrentModeUpdated;

        /// <summary>
        /// Current mode
        /// </summary>
        [JsonIgnore]
        public ModeConfiguration CurrentMode
        {
            get
            {
                // Returns null while either the stored index or the available list is unknown. The
                // object is looked up by index each time it is read.
                if (_currentMode == null || AvailableModeConfigurations == null) { return null; }
                var count = AvailableModeConfigurations.Where(o => o.Index == _currentMode).Count();

                // If the stored index is not in the list, the getter stores the first available
                // mode, which raises CurrentModeUpdated, and returns null for this read. Later
                // reads then resolve to that first mode. An empty available list makes the [0]
                // access throw.
                if (count == 0)
                {
                    CurrentMode = AvailableModeConfigurations[0];
                    return null;
                }

                return AvailableModeConfigurations.Where(o => o.Index == _currentMode).First();
            }
            set
            {
                // Only the index is kept, so assigning a configuration object stores its Index and
                // the getter later returns the matching list entry.
                _currentMode = value.Index;
                CurrentModeUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Requests the available modes
        /// </summary>
        public void FetchAvailableModes()
        {
            VPGetConfigurationInfoRequest configInfo = new VPGetConfigurationInfoRequest(IP, VP_CONFIGURATION_TYPES.MODE);
            VPClient.Writer.PushPackage(configInfo);
        }

        /// <summary>
        /// Fetches the current mode
        /// </summary>
        public void FetchCurrentMode()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.MODE });
            VPClient.Writer.PushPackage(configReq);
        }

        /// <summary>
        /// Sets the current mode
        /// </summary>
        /// <param name="configuration">The mode to set</param>
        /// <param name="callback">The callback on result</param>
        public void SetMode(ModeConfiguration configuration, Action<bool> callback = null)
        {
            // Needs CurrentMode to be resolved first. It sends only when the index differs, so
            // re-selecting the current mode sends nothing and the callback is never called.
            if(CurrentMode.Index != configuration.Index)
            {
                var req = VPSetConfigurationRequest.CreateIndexRequest(IP, VP_CONFIGURATION_TYPES.MODE, configuration.Index);
                // The ack model resends every 500 ms and reports success or failure to the
                // optional callback.
                req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
                VPClient.Writer.PushPackage(req);

                // The local mode is updated before the device acknowledges and is not rolled back
                // if the ack fails.
                CurrentMode = configuration;
            }
        }

        /// <summary>
        /// Latest current frequency update event
        /// </summary>
        public event Action CurrentFrequencyUpdated;
        /// <summary>
        /// Latest available frequencies event
        /// </summary>
        public event Action AvailableFrequenciesUpdated;

        List<FrequencyConfiguration> _availableFrequencyConfigurations = null;

        /// <summary>
        /// Available frequencies
        /// </summary>
        [JsonIgnore]
        public List<FrequencyConfiguration> AvailableFrequencyConfigurations
        {
            get => _availableFrequencyConfigurations;
            set
            {
                _availableFrequencyConfigurations = value;
                AvailableFrequenciesUpdated?.Invoke();
            }
        }

        byte? _currentFrequency = null;

        /// <summary>
        /// Current frequency
        /// </summary>
        [JsonIgnore]
        public FrequencyConfiguration CurrentFrequency
        {
            get
            {
                if (_currentFrequency == null || AvailableFrequencyConfigurations == null) { return null; }

                // Unlike CurrentMode there is no fallback: an index missing from the available
                // list makes First throw InvalidOperationException.
                return AvailableFrequencyConfigurations.Where(o => o.Index == _currentFrequency).First();
            }
            set
            {
                _currentFrequency = value.Index;
                CurrentFrequencyUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Fetches available frequencies
        /// </summary>
        public void FetchAvailableFrequencies()
        {
            VPGetConfigurationInfoRequest configInfo = new VPGetConfigurationInfoRequest(IP, VP_CONFIGURATION_TYPES.FREQ_SETTINGS);
            VPClient.Writer.PushPackage(configInfo);
        }

        /// <summary>
        /// Fetches the current frequency
        /// </summary>
        public void FetchCurrentFrequency()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.FREQ_SETTINGS });
            VPClient.Writer.PushPackage(configReq);
        }

        /// <summary>
        /// Sets current frequency
        /// </summary>
        /// <param name="configuration">Frequency to set</param>
        /// <param name="callback">The callback</param>
        public void SetFrequency(FrequencyConfiguration configuration, Action<bool> callback = null)
        {
            // Same pattern as SetMode: it needs a resolved CurrentFrequency, sends only on change,
            // and updates the local value optimistically.
            if(CurrentFrequency.Index != configuration.Index)
            {
                var req = VPSetConfigurationRequest.CreateIndexRequest(IP, VP_CONFIGURATION_TYPES.FREQ_SETTINGS, configuration.Index);
                req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
                VPClient.Writer.PushPackage(req);

                CurrentFrequency = configuration;
            }
        }

        ushort? _dmxUniverse = null;

        /// <summary>
        /// Latest DMX update universe event
        /// </summary>
        public event Action DmxUniverseUpdated;

        /// <summary>
        /// The universe to recv DMX on
        /// </summary>
        [JsonIgnore]
        public ushort? DmxUniverse
        {
            get => _dmxUniverse;
            set
            {
                _dmxUniverse = value;
                DmxUniverseUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Fetches the DMX universe
        /// </summary>
        public void FetchDmxUniverse()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.UNIVERSE });
            VPClient.Writer.PushPackage(configReq);
        }

        /// <summary>
        /// Sets the DMX universe
        /// </summary>
        /// <param name="universe">The universe to set</param>
        /// <param name="callback">The callback on success</param>
        public void SetDmxUniverse(ushort universe, Action<bool> callback = null)
        {
            // Does nothing until the universe has been fetched, or when the value is unchanged. In
            // those cases no request is sent and the callback is not called.
            if(DmxUniverse != null)
            {
                if(DmxUniverse.Value != universe)
                {
                    var req = VPSetConfigurationRequest.CreateUshortRequest(IP, VP_CONFIGURATION_TYPES.UNIVERSE, universe);
                    req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
                    VPClient.Writer.PushPackage(req);

                    // The local value changes before the ack and stays changed even if the device
                    // rejects it.
                    DmxUniverse = universe;
                }
            }
            
        }

        /// <summary>
        /// Latest DMX address changed event
        /// </summary>
        public event Action DmxAddressUpdated;
        ushort? _dmxAddress = null;

        /// <summary>
        /// The current read DMX address
        /// </summary>
        [JsonIgnore]
        public ushort? DmxAddress
        {
            get => _dmxAddress;
            set
            {
                _dmxAddress = value;
                DmxAddressUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Fetches the DMX address
        /// </summary>
        public void FetchDmxAddress()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.DMXADRRESS });
            VPClient.Writer.PushPackage(configReq);
        }
        /// <summary>
        /// Sets the current DMX address
        /// </summary>
        /// <param name="address">The address to set</param>
        /// <param name="callback">The callback on success</param>
        public void SetDmxAddress(ushort address, Action<bool> callback)
        {
            // Requires DmxAddress to be known. An unknown or unchanged address sends nothing.
            if(DmxAddress != null)
            {
                if(DmxAddress.Value != address)
                {
                    // The previous address is captured so the ack callback can restore it.
                    var cache = DmxAddress.Value;
                    var req = VPSetConfigurationRequest.CreateUshortRequest(IP, VP_CONFIGURATION_TYPES.DMXADRRESS, address);
                    // On a failed ack the local address reverts to the cached value before the
                    // caller's callback runs. The callback is invoked directly, so a null callback
                    // throws when the ack arrives.
                    req.Ack = new AckControllerModel() { CallbackFunction = (o) => { if (!o) DmxAddress = cache; callback(o); }, ResendDelay = TimeSpan.FromMilliseconds(500) };
                    VPClient.Writer.PushPackage(req);

                    // Optimistic update. Together with the rollback above, the local value ends up
                    // matching the ack outcome.
                    DmxAddress = address;
                }
            }
        }

        IPAddress _currentConfiguredIp = null;

        /// <summary>
        /// Latest current configured IP address event
        /// </summary>
        public event Action ConfiguredIpUpdated;

        /// <summary>
        /// The current configured IP address
        /// </summary>
        [JsonIgnore]
        public IPAddress CurrentConfiguredIp
        {
            get => _currentConfiguredIp;
            set
            {
                _currentConfiguredIp = value;
                ConfiguredIpUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Sets the IP address
        /// </summary>
        /// <param name="address">The address to set</param>
        /// <param name="callback">The callback on success</param>
        public void SetIpAddress(IPAddress address, Action<bool> callback = null)
        {
            // Sends the address bytes with an ack. CurrentConfiguredIp is not changed locally and
            // updates only after a later FetchConfiguredIpAddress response.
            var req = VPSetConfigurationRequest.CreateByteArrayRequest(IP, VP_CONFIGURATION_TYPES.IP_ADDRESS, address.GetAddressBytes());
            req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(req);
        }

        /// <summary>
        /// Fetches the configured IP address
        /// </summary>
        public void FetchConfiguredIpAddress()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.IP_ADDRESS });
            VPClient.Writer.PushPackage(configReq);
        }

        string _longName = null;

        /// <summary>
        /// Latest Long name update
        /// </summary>
        public event Action LongNameUpdated;

        /// <summary>
        /// The current long name (human readable name)
        /// </summary>
        [JsonIgnore]
        public string LongName
        {
            get => _longName;
            set
            {
                _longName = value;
                LongNameUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Sets the current long name
        /// </summary>
        /// <param name="name">The long name to set</param>
        /// <param name="callback">The callback on success</param>
        public void SetLongName(string name, Action<bool> callback = null)
        {
            // Null or empty names are ignored without a request or callback.
            if(name != null && name != "")
            {
                // Longer names are cut to 64 characters. Example: a 70-character name keeps its
                // first 64, and that truncated value is also what LongName stores.
                if (name.Length > 64) name = name.Substring(0, 64);

                // 64 is passed as the string field size to match the truncation above.
                var req = VPSetConfigurationRequest.CreateStringRequest(IP, VP_CONFIGURATION_TYPES.LONG_NAME, name, 64);
                req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
                VPClient.Writer.PushPackage(req);

                LongName = name;
            }
        }

        /// <summary>
        /// Fetches the long name
        /// </summary>
        public void FetchLongName()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.LONG_NAME });
            VPClient.Writer.PushPackage(configReq);
        }

        PhysicalAddress _macAddress = null;
        /// <summary>
        /// Latest MAC address changed event
        /// </summary>
        public event Action MacAddressUpdated;

        /// <summary>
        /// The current configured mac address
        /// </summary>
        [JsonIgnore]
        public PhysicalAddress CurrentMacAddress
        {
            get => _macAddress;
            set
            {
                _macAddress = value;
                MacAddressUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Sets the current mac address
        /// </summary>
        /// <param name="address">The address to set</param>
        /// <param name="callback">The callback on success</param>
        public void SetMacAddress(PhysicalAddress address, Action<bool> callback = null)
        {
            // Like SetIpAddress, the local CurrentMacAddress is left unchanged until the next
            // fetch.
            var req = VPSetConfigurationRequest.CreateByteArrayRequest(IP, VP_CONFIGURATION_TYPES.MAC_ADDRESS, address.GetAddressBytes());
            req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(req);
        }

        /// <summary>
        /// Fetches the mac address
        /// </summary>
        public void FetchMacAddress()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.MAC_ADDRESS });
            VPClient.Writer.PushPackage(configReq);
        }

        string _configuredSerialNumber = null;

        /// <summary>
        /// Last serial number changed event
        /// </summary>
        public event Action SerialNumberUpdated;

        /// <summary>
        /// The configured serial number
        /// </summary>
        [JsonIgnore]
        public string ConfiguredSerialNumber
        {
            get => _configuredSerialNumber; 
            set
            {
                _configuredSerialNumber = value;
                SerialNumberUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Sets the serial number
        /// </summary>
        /// <param name="serialStr">The serial number to set</param>
        /// <param name="callback">The callback on success</param>
        public void SetSerial(string serialStr, Action<bool> callback = null)
        {
            // Passes 20 as the field size. The string is not truncated here, and the untruncated
            // input is what ConfiguredSerialNumber stores.
            var req = VPSetConfigurationRequest.CreateStringRequest(IP, VP_CONFIGURATION_TYPES.SERIAL, serialStr, 20);
            req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(req);

            ConfiguredSerialNumber = serialStr;
        }

        /// <summary>
        /// Fetches the serial number
        /// </summary>
        public void FetchSerial()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.SERIAL });
            VPClient.Writer.PushPackage(configReq);
        }
        string _shortName = null;

        /// <summary>
        /// Last short name update
        /// </summary>
        public event Action ShortNameUpdated;

        /// <summary>
        /// Current errors changed event
        /// </summary>
        public event Action CurrentErrorsUpdated;

        /// <summary>
        /// The short name of the device
        /// </summary>
        [JsonIgnore]
        public string ShortName
        {
            get => _shortName;
            set
            {
                _shortName = value;
                ShortNameUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Sets the short name
        /// </summary>
        /// <param name="name">The short name to set</param>
        /// <param name="callback">The callback on success</param>
        public void SetShortName(string name, Action<bool> callback = null)
        {
            // Uses an 18-character field. ShortName is not updated locally, so it reflects only
            // the last fetched value.
            var req = VPSetConfigurationRequest.CreateStringRequest(IP, VP_CONFIGURATION_TYPES.SHORT_NAME, name, 18);
            req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(req);
        }

        /// <summary>
        /// Fetches the short name
        /// </summary>
        public void FetchShortName()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.SHORT_NAME });
            VPClient.Writer.PushPackage(configReq);
        }

        /// <summary>
        /// Latest flip event
        /// </summary>
        public event Action FlipUpdated;

        bool? _flip = null;

        /// <summary>
        /// Is the device in flip state
        /// </summary>
        [JsonIgnore]
        public bool? Flip
        {
            get => _flip;
            set
            {
                _flip = value;
                FlipUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Fetches the flip state
        /// </summary>
        public void FetchFlip()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.FLIP_PIXELS });
            VPClient.Writer.PushPackage(configReq);
        }
        /// <summary>
        /// Sets the flip state
        /// </summary>
        /// <param name="flip">Flip state</param>
        /// <param name="callback">The callback on success</param>
        public void SetFlip(bool flip, Action<bool> callback)
        {
            // Sends the flag with an ack and updates Flip before the ack, without rollback on
            // failure.
            var req = VPSetConfigurationRequest.CreateBoolRequest(IP, VP_CONFIGURATION_TYPES.FLIP_PIXELS, flip);
            req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(req);

            Flip = flip;
        }

        /// <summary>
        /// Latest Blackout bootloader update
        /// </summary>
        public event Action BlackoutBootloaderUpdated;

        bool? _blackoutBootloader = null;

        /// <summary>
        /// Should the device's buildin pixel output be blackout.
        /// This allows for a seperate mius strand when doing firmware updates
        /// </summary>
        [JsonIgnore]
        public bool? BlackoutBootloader
        {
            get => _blackoutBootloader;
            set
            {
                _blackoutBootloader = value;
                BlackoutBootloaderUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Fetches the blackout bootloader state
        /// </summary>
        public void FetchBlackoutBootloader()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.BLACKOUT_BOOTLOADER });
            VPClient.Writer.PushPackage(configReq);
        }

        /// <summary>
        /// Sets the blackout bootloader state
        /// </summary>
        /// <param name="blackout">Black out state</param>
        /// <param name="callback">The callback on success</param>
        public void SetBlackoutBootloader(bool blackout, Action<bool> callback)
        {
            // Same optimistic pattern as SetFlip for the blackout bootloader flag.
            var req = VPSetConfigurationRequest.CreateBoolRequest(IP, VP_CONFIGURATION_TYPES.BLACKOUT_BOOTLOADER, blackout);
            req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(req);

            BlackoutBootloader = blackout;
        }

        /// <summary>
        /// Latest current color calibration mode changed event
        /// </summary>
        public event Action CurrentColorCalibrationModeUpdated;

        /// <summary>
        /// Latest available color calibration mode changed event
        /// </summary>
        public event Action AvailableColorCalibrationModesUpdated;

        List<ColorCalibrationConfiguration> _availableColorCalibrationConfigurations = null;

        /// <summary>
        /// Available Color Calibration modes
        /// </summary>
        [JsonIgnore]
        public List<ColorCalibrationConfiguration> AvailableColorCalibrationConfigurations
        {
            get => _availableColorCalibrationConfigurations;
            set
            {
                _availableColorCalibrationConfigurations = value;
                AvailableColorCalibrationModesUpdated?.Invoke();
            }
        }

        byte? _currentColorCalibrationMode = null;
        /// <summary>
        /// The current color calibration mode
        /// </summary>
        [JsonIgnore]
        public ColorCalibrationConfiguration CurrentColorCalibrationMode
        {
            get
            {
                // Mirrors CurrentMode: null when either part is unknown, and fallback to the first
                // available entry when the index is not listed.
                if (_currentColorCalibrationMode == null || AvailableColorCalibrationConfigurations == null) { return null; }
                var count = AvailableColorCalibrationConfigurations.Where(o => o.Index == _currentColorCalibrationMode).Count();

                if (count == 0)
                {
                    // Assigning here raises CurrentColorCalibrationModeUpdated from inside a
                    // getter. This read still returns null, and the next read returns the first
                    // entry.
                    CurrentColorCalibrationMode = AvailableColorCalibrationConfigurations[0];
                    return null;
                }

                return AvailableColorCalibrationConfigurations.Where(o => o.Index == _currentColorCalibrationMode).First();
            }
            set
            {
                _currentColorCalibrationMode = value.Index;
                CurrentColorCalibrationModeUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Fetches available color calibration modes
        /// </summary>
        public void FetchAvailableColorCalibrationModes()
        {
            VPGetConfigurationInfoRequest configInfo = new VPGetConfigurationInfoRequest(IP, VP_CONFIGURATION_TYPES.COLOR_CALIBRATION_MODE);
            VPClient.Writer.PushPackage(configInfo);
        }
        /// <summary>
        /// Fetches the current color calibration mode
        /// </summary>
        public void FetchCurrentColorCalibrationMode()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.COLOR_CALIBRATION_MODE });
            VPClient.Writer.PushPackage(configReq);
        }

        /// <summary>
        /// Sets the current color calibration mode
        /// </summary>
        /// <param name="configuration">The mode to set</param>
        /// <param name="callback">The callback on success</param>
        public void SetColorCalibrationMode(ColorCalibrationConfiguration configuration, Action<bool> callback = null)
        {
            // Needs a resolved CurrentColorCalibrationMode. It sends only when the index differs,
            // then updates locally before the ack.
            if (CurrentColorCalibrationMode.Index != configuration.Index)
            {
                var req = VPSetConfigurationRequest.CreateIndexRequest(IP, VP_CONFIGURATION_TYPES.COLOR_CALIBRATION_MODE, configuration.Index);
                req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
                VPClient.Writer.PushPackage(req);

                CurrentColorCalibrationMode = configuration;
            }
        }

        /// <summary>
        /// Latest Vled update event
        /// </summary>
        public event Action VLedUpdated;

        byte? _vled = null;

        /// <summary>
        /// The input voltage off the device
        /// </summary>
        [JsonIgnore]
        public byte? VLed
        {
            get => _vled;
            set
            {
                _vled = value;
                VLedUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Fetches the Vled now
        /// </summary>
        public void FetchVLed()
        {
            VPGetConfigurationRequest configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.VLED });
            VPClient.Writer.PushPackage(configReq);
        }
        /// <summary>
        /// Sets the vled threshold
        /// </summary>
        /// <param name="vled">The vled threshold volage</param>
        /// <param name="callback">Callback on success</param>
        public void SetVLed(byte vled, Action<bool> callback)
        {
            // The voltage is sent as a one-byte array. This ack retries up to 30 times at 500 ms
            // intervals, more than the other setters specify.
            var req = VPSetConfigurationRequest.CreateByteArrayRequest(IP, VP_CONFIGURATION_TYPES.VLED, new byte[] { vled });
            req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500), TimesToRetry = 30 };
            VPClient.Writer.PushPackage(req);

            VLed = vled;
        }

        /// <summary>
        /// Latest current device type configuration event
        /// </summary>
        public event Action CurrentDeviceTypeUpdated;
        /// <summary>
        /// Latest available device type configuration event
        /// </summary>
        public event Action AvailableDeviceTypesUpdated;

        List<DeviceTypeConfiguration> _availableDeviceTypeConfigurations = null;

        /// <summary>
        /// Available device types
        /// </summary>
        [JsonIgnore]
        public List<DeviceTypeConfiguration> AvailableDeviceTypeConfigurations
        {
            get => _availableDeviceTypeConfigurations;
            set
            {
                _availableDeviceTypeConfigurations = value;
                AvailableDeviceTypesUpdated?.Invoke();
            }
        }

        byte? _currentDeviceType = null;
        /// <summary>
        /// The current device type
        /// </summary>
        [JsonIgnore]
        public DeviceTypeConfiguration CurrentDeviceType
        {
            get
            {
                if (_currentDeviceType == null || AvailableDeviceTypeConfigurations == null) { return null; }

                // No fallback: First throws InvalidOperationException if the stored index,
                // including the default 1 set for index-less responses, is not in the available
                // list.
                return AvailableDeviceTypeConfigurations.Where(o => o.Index == _currentDeviceType).First();
            }
            set
            {
                _currentDeviceType = value.Index;
                CurrentDeviceTypeUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Fetches available device types
        /// </summary>
        public void FetchAvailableDeviceTypes()
        {
            VPGetConfigurationInfoRequest configInfo = new VPGetConfigurationInfoRequest(IP, VP_CONFIGURATION_TYPES.DEVICE_TYPE);
            VPClient.Writer.PushPackage(configInfo);
        }

        /// <summary>
        /// Fetches current device type
        /// </summary>
        public void FetchCurrentDeviceType()
        {
            var configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.DEVICE_TYPE });
            VPClient.Writer.PushPackage(configReq);
        }

        /// <summary>
        /// Sets the receive type of a device
        /// </summary>
        /// <param name="configuration">The device type to set</param>
        /// <param name="callback">The callback on success</param>
        public void SetDeviceType(DeviceTypeConfiguration configuration, Action<bool> callback = null)
        {
            // Requires CurrentDeviceType to be resolved. It sends only when the index differs and
            // updates the local value before the ack.
            if (CurrentDeviceType.Index != configuration.Index)
            {
                var req = VPSetConfigurationRequest.CreateIndexRequest(IP, VP_CONFIGURATION_TYPES.DEVICE_TYPE, configuration.Index);
                req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
                VPClient.Writer.PushPackage(req);

                CurrentDeviceType = configuration;
            }
        }

        /// <summary>
        /// The latest current merge method configuration event
        /// </summary>
        public event Action CurrentMergeMethodUpdated;
        /// <summary>
        /// Latest available merge method configuration
        /// </summary>
        public event Action AvailableMergeMethodsUpdated;

        List<MergeMethodConfiguration> _availableMergeMethodConfigurations = null;

        /// <summary>
        /// Available merge methods
        /// </summary>
        [JsonIgnore]
        public List<MergeMethodConfiguration> AvailableMergeMethodConfigurations
        {
            get => _availableMergeMethodConfigurations;
            set
            {
                _availableMergeMethodConfigurations = value;
                AvailableMergeMethodsUpdated?.Invoke();
            }
        }

        byte? _currentMergeMethod = null;

        /// <summary>
        /// Current merge method
        /// </summary>
        [JsonIgnore]
        public MergeMethodConfiguration CurrentMergeMethod
        {
            get
            {
                if (_currentMergeMethod == null || AvailableMergeMethodConfigurations == null) { return null; }

                // Same strict lookup as CurrentDeviceType. A merge method index missing from the
                // list makes First throw.
                return AvailableMergeMethodConfigurations.Where(o => o.Index == _currentMergeMethod).First();
            }
            set
            {
                _currentMergeMethod = value.Index;
                CurrentMergeMethodUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Fetches available merge methods
        /// </summary>
        public void FetchAvailableMergeMethods()
        {
            VPGetConfigurationInfoRequest configInfo = new VPGetConfigurationInfoRequest(IP, VP_CONFIGURATION_TYPES.MERGE_METHOD);
            VPClient.Writer.PushPackage(configInfo);
        }

        /// <summary>
        /// Fetches the current merge method
        /// </summary>
        public void FetchCurrentMergeMethod()
        {
            var configReq = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.MERGE_METHOD });
            VPClient.Writer.PushPackage(configReq);
        }

        /// <summary>
        /// Sets the merge method of a device
        /// </summary>
        /// <param name="configuration">The merge method to set</param>
        /// <param name="callback">The callback on success</param>
        public void SetMergeMethod(MergeMethodConfiguration configuration, Action<bool> callback = null)
        {
            // Same change-only, optimistic pattern as the other index setters. It needs
            // CurrentMergeMethod to be resolved first.
            if (CurrentMergeMethod.Index != configuration.Index)
            {
                var req = VPSetConfigurationRequest.CreateIndexRequest(IP, VP_CONFIGURATION_TYPES.MERGE_METHOD, configuration.Index);
                req.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
                VPClient.Writer.PushPackage(req);

                CurrentMergeMethod = configuration;
            }
        }


        /// <summary>
        /// Latest firmware update event
        /// </summary>
        public event Action UpdateStatusUpdated;
        /// <summary>
        /// Latest firmware progress event
        /// </summary>
        public event Action UpdateProgressUpdated;

        /// <summary>
        /// Set to None by the constructor and to Updating by UpdateFirmware. The setter raises
        /// UpdateStatusUpdated on every assignment.
        /// </summary>
        FirmwareUpdateStatus _updateStatus;
        /// <summary>
        /// The current firmware state
        /// </summary>
        public FirmwareUpdateStatus UpdateStatus
        {
            get => _updateStatus;
            set
            {
                _updateStatus = value;
                UpdateStatusUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Starts at 0 and is reset to 0 by UpdateFirmware. Each write raises
        /// UpdateProgressUpdated.
        /// </summary>
        double _updateProgress = 0.0;

        /// <summary>
        /// If the devices firware is updating the progress in percent
        /// If the UpdateStatus is not updating this value is non-readable
        /// </summary>
        public double UpdateProgress
        {
            get => _updateProgress;
            set
            {
                _updateProgress = value;
                UpdateProgressUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Gets the available firmware version available in a string
        /// </summary>
        public string AvailableFirmwareVersion
        {
            get
            {
                // Asks the firmware updater which image applies to this device. It returns null
                // when there is none.
                var firmware = VPClient.DeviceFirmwareUpdater.GetFirmware(this);
                if (firmware == null) return null;
                return $"{firmware.Header.FirmwareVersion[0]}.{firmware.Header.FirmwareVersion[1]}.{firmware.Header.FirmwareVersion[2]}.{firmware.Header.FirmwareVersion[3]}";
            }
        }

        /// <summary>
        /// Automatically updates the device to the available newest firmware
        /// </summary>
        public void UpdateFirmware()
        {
            // Marks the update as started and resets progress before sending the force-boot
            // command, so listeners see Updating with 0 before anything else.
            UpdateStatus = FirmwareUpdateStatus.Updating;
            UpdateProgress = 0;
            JumpToBootLoader();
        }

        /// <summary>
        /// Time of the last force-boot command. It defaults to DateTime.MinValue, so SpinUpdate
        /// sends at once if no jump has been sent yet.
        /// </summary>
        DateTime LastJumpTpBootloaderSent;
        /// <summary>
        /// Called repeatedly while updating. It resends the force-boot command only when more than
        /// 5 seconds have passed since the last one, using local wall-clock time.
        /// </summary>
        public void SpinUpdate()
        {
            // Make sure there is at least 5 seconds to every ack packet. Even with ->
            // Several retries this should be more than enough to jump this device
            if (DateTime.Now - LastJumpTpBootloaderSent > TimeSpan.FromSeconds(5))
                JumpToBootLoader();
        }

        /// <summary>
        /// Forces the device to jump to boot loader
        /// </summary>
        public void JumpToBootLoader()
        {
            // The timestamp is recorded before pushing, so SpinUpdate counts its 5-second gap from
            // this call.
            LastJumpTpBootloaderSent = DateTime.Now;
            VPCommandRequest req = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_FORCE_BOOT);
            VPClient.Writer.PushPackage(req);
        }
    }
}
