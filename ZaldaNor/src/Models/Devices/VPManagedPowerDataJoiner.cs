/*
 * Models one managed device on the network and keeps a local copy of its configuration: IP, long
 * and short name, MAC, serial, MACs seen on the secondary port, bootloader version and current
 * errors. Requests go out through VPClient.Writer, and replies come back through the reader's
 * packageReceived event, where Reader_packageReceived matches the package type and the sender IP
 * and assigns the matching property. Every property setter raises its own Updated event, and seven
 * of those events feed UpdateConfigurationState, which flips IsConfigurationFetched once all seven
 * values are present. The warning count in each incoming header can also trigger a re-fetch of the
 * error list. The class also sends one-shot commands (reboot, mute, relay, factory default) and
 * starts firmware updates by forcing the device into its bootloader. Dispose removes every
 * subscription the constructor made.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ZaldaNor.Controllers;
using ZaldaNor.Controllers.ControllerModels;
using ZaldaNor.Models.Firmwares;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Models.Interfaces.Configurations;
using ZaldaNor.Packages;
using ZaldaNor.Packages.Request;
using ZaldaNor.Packages.Request.CommandRequest;
using ZaldaNor.Packages.Response;
using ZaldaNor.Packages.Response.CommandResponses;
using ZaldaNor.Packages.Response.GetConfigurationResponses;


namespace ZaldaNor.Models.Devices
{
    public class VPManagedPowerDataJoiner : VPDevice,
        //--Configurations

        IIpAddresConfiguration, ILongNameConfiguration, IMacAddressConfiguration, ISerialConfiguration, IShortNameConfiguration,

        //--Commands Granted----------------------------------------------------------------------------

        IResetDeviceCommand, IErrorDeviceCommand, IMuteCommand, IMacsOnSecondaryPortCommand, IGetBootloaderVersionCommand, IRelayDataCommand,
        IGetInternalStatusDataCommand, ISaveModifiedIPCommand, ISetFactoryDefaultCommand,

        //--Firmware Update Granted---------------------------------------------------------------------

        IUpdateFirmware


    {
        #region VPDevice Implemintation
        private bool _isConfigurationFetched = false;
        /// <summary>
        /// The setter raises ConfigurationFetchedUpdated only when the flag actually changes, so
        /// repeated property updates that keep all values present do not raise it again.
        /// </summary>
        public override bool IsConfigurationFetched {
            get { return _isConfigurationFetched; }
            internal set
            {
                if(_isConfigurationFetched != value)
                {
                    _isConfigurationFetched = value;
                    ConfigurationFetchedUpdated?.Invoke();
                }
            }
        }
        /// <summary>
        /// Runs after every configuration setter through the subscriptions in
        /// AddConfigurationEventListners. The flag becomes true only when all seven values are
        /// non-null, and BootloaderVersion must hold a value. Errors takes no part in this check.
        /// Setting any one of the seven back to null turns the flag off again.
        /// </summary>
        private void UpdateConfigurationState()
        {
            if (
                (CurrentConfiguredIp != null) &&
                (LongName != null) &&
                (CurrentMacAddress != null) &&
                (ConfiguredSerialNumber != null) &&
                (ShortName != null) &&
                (MacsOnSecoundaryPort != null) &&
                (BootloaderVersion.HasValue))
            {
                IsConfigurationFetched = true;
            }
            else
            {
                IsConfigurationFetched = false;
            }
        }

        #endregion

        #region Ctor -----------------------------------

        /// <summary>
        /// Only the sender address and the device type id are taken from the search response. The
        /// reader subscription made here must be matched by the removal in Dispose, or the handler
        /// would keep this object reachable.
        /// </summary>
        internal VPManagedPowerDataJoiner(VPSearchResponse resp) : base (resp.From, resp.DeviceTypeId)
        {
            VPClient.Reader.packageReceived += Reader_packageReceived;
            AddConfigurationEventListners();
        }

        /// <summary>
        /// This must stay in step with Dispose, which removes exactly these seven handlers.
        /// </summary>
        private void AddConfigurationEventListners()
        {
            ConfiguredIpUpdated         += UpdateConfigurationState;
            LongNameUpdated             += UpdateConfigurationState;
            MacAddressUpdated           += UpdateConfigurationState;
            SerialNumberUpdated         += UpdateConfigurationState;
            ShortNameUpdated            += UpdateConfigurationState;
            MacsOnSecoundaryPortUpdated += UpdateConfigurationState;
            BootloaderVersionUpdated    += UpdateConfigurationState;
        }

        #endregion

        #region VPDevice Events Implemintation --------------------------------------------

        public override event Action ConfigurationFetchedUpdated;

        #endregion

        #region Reader Processing ---------------------------

        /// <summary>
        /// Holds the last warning count seen in a header from this device. It starts at 0, so the
        /// first package that reports any warnings triggers an error fetch.
        /// </summary>
        byte lstWarningCnt = 0;
        /// <summary>
        /// Runs for every package the reader delivers. A branch acts only when the sender equals
        /// this device's IP, and packages from other senders change nothing.
        /// </summary>
        private void Reader_packageReceived(VPPackage obj)
        {
            // The error list is re-requested when the header's count differs from the last count
            // seen, or from the number of errors held. For example, a header reporting 2 while
            // lstWarningCnt is 0 stores 2 and sends CT_GET_ERRORS. Once the reply sets Errors to
            // two entries, later packages reporting 2 no longer trigger a fetch.
            if (obj.Header.WarningsCnt != lstWarningCnt || Errors.Count != lstWarningCnt)
            {
                if (obj.From.Equals(IP))
                {
                    lstWarningCnt = obj.Header.WarningsCnt;
                    FetchCurrentErrors();
                }
            }

            // Each reply type maps to one property, and the first match returns. Assigning the
            // property raises its Updated event and, for configuration values, rechecks
            // IsConfigurationFetched.
            if (obj is VPGetConfigurationIPAddressResponse && obj.From.Equals(IP))
            {
                CurrentConfiguredIp = (obj as VPGetConfigurationIPAddressResponse).IpAddress;
                return;
            }
            if (obj is VPGetConfigurationLongNameResponse && obj.From.Equals(IP))
            {
                LongName = (obj as VPGetConfigurationLongNameResponse).LongName;
                return;
            }
            if (obj is VPGetConfigurationMacAddressResponse && obj.From.Equals(IP))
            {
                CurrentMacAddress = (obj as VPGetConfigurationMacAddressResponse).MacAddress;
                return;
            }
            if (obj is VPGetConfigurationSerialResponse && obj.From.Equals(IP))
            {
                ConfiguredSerialNumber = (obj as VPGetConfigurationSerialResponse).Serial;
                return;
            }
            if (obj is VPGetConfigurationShortNameResponse && obj.From.Equals(IP))
            {
                ShortName = (obj as VPGetConfigurationShortNameResponse).ShortName;
                return;
            }
            if (obj is VPCommandErrosResponse && obj.From.Equals(IP))
            {
                Errors = (obj as VPCommandErrosResponse).Errors;
                return;
            }
            if (obj is VPCommandGetMacsOnSecoundPortResponse && obj.From.Equals(IP))
            {
                MacsOnSecoundaryPort = (obj as VPCommandGetMacsOnSecoundPortResponse).Addresses;
                return;
            }
            if (obj is VPCommandGetBootloaderVersionResponse && obj.From.Equals(IP))
            {
                // The two version bytes of the reply are combined into the nullable tuple, which
                // gives BootloaderVersion its value.
                BootloaderVersion = ((obj as VPCommandGetBootloaderVersionResponse).Major, (obj as VPCommandGetBootloaderVersionResponse).Minor);
                return;
            }
        }

        #endregion

        #region Properties

        // Current IP Configuration on device
        private IPAddress _currentConfiguredIp;
        public IPAddress CurrentConfiguredIp
        {
            get { return _currentConfiguredIp; }
            set
            {
                // The event fires on every assignment, even when the value is unchanged, including
                // the assignments made by reply handling.
                _currentConfiguredIp = value;
                ConfiguredIpUpdated?.Invoke();
            }
        }
        public event Action ConfiguredIpUpdated;
        /// <summary>
        /// Sends the new IP with an acknowledgement that resends every 500 ms and reports success
        /// through callback. CurrentConfiguredIp is not changed here; it changes only when a later
        /// configuration reply is received or a caller assigns it.
        /// </summary>
        public void SetIpAddress(IPAddress address, Action<bool> callback = null)
        {
            // GetAddressBytes yields 4 bytes for an IPv4 address and 16 for IPv6, and they are
            // sent as given.
            var package = VPSetConfigurationRequest.CreateByteArrayRequest(IP, VP_CONFIGURATION_TYPES.IP_ADDRESS, address.GetAddressBytes());
            package.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(package);
        }
        /// <summary>
        /// Only a request is sent here; the value arrives later through Reader_packageReceived. The
        /// other Fetch methods work the same way.
        /// </summary>
        public void FetchConfiguredIpAddress()
        {
            VPGetConfigurationRequest package = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.IP_ADDRESS });
            VPClient.Writer.PushPackage(package);
        }


        // LongName
        private string _longName;
        public event Action LongNameUpdated;
        public string LongName
        {
            get { return _longName; }
            set
            {
                _longName = value;
                LongNameUpdated?.Invoke();
            }
        }
        public void SetLongName(string name, Action<bool> callback = null)
        {
            // A null or empty name returns at once: nothing is sent, the callback is never invoked
            // and LongName stays as it was.
            if (name == null || name == "")
                return;
            // Names longer than 64 characters are cut. For example, a 70-character name sends and
            // stores only its first 64 characters. The same 64 is passed as the length argument of
            // CreateStringRequest.
            if (name.Length > 64)
                name = name.Substring(0, 64);

            var package = VPSetConfigurationRequest.CreateStringRequest(IP, VP_CONFIGURATION_TYPES.LONG_NAME, name, 64);
            package.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(package);

            // The local value is set as soon as the request is queued, before any acknowledgement.
            // LongNameUpdated therefore fires even if the device later rejects the change.
            LongName = name;
        }
        public void FetchLongName()
        {
            VPGetConfigurationRequest package = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.LONG_NAME });
            VPClient.Writer.PushPackage(package);
        }


        // MAC Address
        private PhysicalAddress _macAddress;
        public event Action MacAddressUpdated;
        public PhysicalAddress CurrentMacAddress
        {
            get { return _macAddress; }
            set
            {
                _macAddress = value;
                MacAddressUpdated?.Invoke();
            }
        }
        public void SetMacAddress(PhysicalAddress address, Action<bool> callback = null)
        {
            // Sends whatever bytes the PhysicalAddress holds. As with SetIpAddress,
            // CurrentMacAddress is left unchanged until a reply arrives.
            var package = VPSetConfigurationRequest.CreateByteArrayRequest(IP, VP_CONFIGURATION_TYPES.MAC_ADDRESS, address.GetAddressBytes());
            package.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(package);
        }
        public void FetchMacAddress()
        {
            VPGetConfigurationRequest package = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.MAC_ADDRESS });
            VPClient.Writer.PushPackage(package);
        }

        // Serial
        private string _configuredSerialNumber;
        public event Action SerialNumberUpdated;
        public string ConfiguredSerialNumber
        {
            get { return _configuredSerialNumber; }
            set
            {
                _configuredSerialNumber = value;
                SerialNumberUpdated?.Invoke();
            }
        }
        public void SetSerial(string serialStr, Action<bool> callback = null)
        {
            // Unlike SetLongName, this does no null check or truncation here; 20 is passed as the
            // string length.
            var package = VPSetConfigurationRequest.CreateStringRequest(IP, VP_CONFIGURATION_TYPES.SERIAL, serialStr, 20);
            package.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(package);

            // ConfiguredSerialNumber is updated right away, without waiting for the
            // acknowledgement.
            ConfiguredSerialNumber = serialStr;
        }
        public void FetchSerial()
        {
            VPGetConfigurationRequest package = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.SERIAL });
            VPClient.Writer.PushPackage(package);
        }


        // ShortName
        private string _shortName;
        public event Action ShortNameUpdated;
        public string ShortName
        {
            get { return _shortName; }
            set
            {
                _shortName = value;
                ShortNameUpdated?.Invoke();
            }
        }
        public void SetShortName(string name, Action<bool> callback = null)
        {
            // 18 is passed as the string length. ShortName is not updated locally; it changes only
            // when a configuration reply arrives.
            var package = VPSetConfigurationRequest.CreateStringRequest(IP, VP_CONFIGURATION_TYPES.SHORT_NAME, name, 18);
            package.Ack = new AckControllerModel() { CallbackFunction = callback, ResendDelay = TimeSpan.FromMilliseconds(500) };
            VPClient.Writer.PushPackage(package);
        }
        public void FetchShortName()
        {
            VPGetConfigurationRequest package = new VPGetConfigurationRequest(IP, new List<VP_CONFIGURATION_TYPES>() { VP_CONFIGURATION_TYPES.SHORT_NAME });
            VPClient.Writer.PushPackage(package);
        }


        // Current Errors
        public event Action CurrentErrorsUpdated;
        public void FetchCurrentErrors()
        {
            // The reply, a VPCommandErrosResponse from this device, replaces Errors in
            // Reader_packageReceived. This method is also called automatically whenever the
            // warning count changes.
            VPCommandRequest package = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_GET_ERRORS, null);
            VPClient.Writer.PushPackage(package);
        }
        /// <summary>
        /// The list starts empty rather than null, so Errors.Count is 0 before any reply.
        /// </summary>
        private List<ErrorClass> _errors = new List<ErrorClass>();
        public event Action ErrorsUpdated;
        public List<ErrorClass> Errors
        {
            get { return _errors; }
            set
            {
                _errors = value;
                ErrorsUpdated?.Invoke();
            }
        }
        public void ClearErrors()
        {
            // Only the local list is replaced; nothing is sent to the device. If lstWarningCnt is
            // non-zero, for example 3, Errors.Count becomes 0 and no longer matches, so the next
            // package from the device requests the errors again.
            Errors = new List<ErrorClass>();
        }

        //Mac Addresses found on the secoundary port

        private List<MAC_Address> _macs;
        public void FetchKnownMacs()
        {
            // Uses the Cached mode. Each of these three methods sends the same command with a
            // different mode, and a VPCommandGetMacsOnSecoundPortResponse from this device
            // replaces MacsOnSecoundaryPort.
            VPCommand_GetMacsOnSecondPort package = new VPCommand_GetMacsOnSecondPort(IP, VPCommand_GetMacsOnSecondPort.GetMacsOnSecondPort_CacheMode.Cached);
            VPClient.Writer.PushPackage(package);
        }
        public void ClearCache()
        {
            // Uses the GetSPT mode of the same command.
            VPCommand_GetMacsOnSecondPort package = new VPCommand_GetMacsOnSecondPort(IP, VPCommand_GetMacsOnSecondPort.GetMacsOnSecondPort_CacheMode.GetSPT);
            VPClient.Writer.PushPackage(package);
        }
        public void ClearSTPCache()
        {
            // Uses the ClearAndGetSpt mode of the same command.
            VPCommand_GetMacsOnSecondPort package = new VPCommand_GetMacsOnSecondPort(IP, VPCommand_GetMacsOnSecondPort.GetMacsOnSecondPort_CacheMode.ClearAndGetSpt);
            VPClient.Writer.PushPackage(package);
        }
        public event Action MacsOnSecoundaryPortUpdated;
        public List<MAC_Address> MacsOnSecoundaryPort
        {
            get { return _macs; }
            set
            {
                _macs = value;
                MacsOnSecoundaryPortUpdated?.Invoke();
            }
        }

        // Bootsloader version
        private (byte Major, byte Minor)? _bootloaderVersion;
        public event Action BootloaderVersionUpdated;
        /// <summary>
        /// The value stays null until a bootloader version reply arrives, and until then
        /// IsConfigurationFetched cannot become true.
        /// </summary>
        public (byte Major, byte Minor)? BootloaderVersion
        {
            get { return _bootloaderVersion; }
            set
            {
                _bootloaderVersion = value;
                BootloaderVersionUpdated?.Invoke();
            }
        }
        public void FetchBootloaderVersion()
        {
            VPCommandRequest package = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_GET_BOOTLOADER_VERSION, null);
            VPClient.Writer.PushPackage(package);
        }

        #endregion

        #region Public Methods


        public void Reset()
        {
            // Sends a reboot with no acknowledgement and no wait for a response.
            VPCommandRequest package = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_REBOOT, null);
            VPClient.Writer.PushPackage(package);
        }

        public void Mute(bool mute, UInt16 muteToken)
        {
            // The flag is sent as byte 1 for mute and byte 0 for unmute, together with the
            // caller's token.
            VPCommand_MuteRequest package = new VPCommand_MuteRequest(IP, (mute) ? (byte)1 : (byte)0, muteToken);
            VPClient.Writer.PushPackage(package);
        }

        public void RelayData(System.Net.NetworkInformation.PhysicalAddress destMac, System.Net.IPAddress destIp, byte[] data)
        {
            // The destination MAC, destination IP and payload are handed to the request unchanged,
            // and nothing waits for a reply.
            VPCommand_RelayDataRequest package = new VPCommand_RelayDataRequest(IP, destMac, destIp, data);
            VPClient.Writer.PushPackage(package);
        }
        
        //get status data IDs
        private List<(int Id, string Desc)> InternalDataIds = new List<(int Id, string Desc)>();

        //get status data entris from board
        public async Task<List<InternalStatusData>> GetInternalStatusDatas()
        {
            List<InternalStatusData> returnData = new List<InternalStatusData>();
            // Waits for a response, retrying with a 500 ms interval and 5 as the retry argument.
            // When no response comes back, an empty list is returned instead of null.
            var resp = await VPClient.Writer.PushPackageAndWaitForResponseWithRetries(new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_GET_INTERNAL_STATUS_DATA, null), TimeSpan.FromMilliseconds(500), 5);
            if(resp == null)
            {
                return returnData;
            }
            foreach (var item in (resp as VPCommandGetInternalStatusData_Response).Entries)
            {
                // Each entry's id is cast to ushort. Its name is looked up in InternalDataIds;
                // when no id matches, FirstOrDefault returns the default tuple, so Name is null.
                returnData.Add(new InternalStatusData() {Id = (ushort)item.Item1, Name = InternalDataIds.Where(o => o.Id == item.Item1).FirstOrDefault().Desc, Data = item.Item2 });
            }
            return returnData;
        }

        #endregion

        #region Command Implemintation

        public void SetMainsPowerRelay(bool state)
        {
            // Sends the requested relay state and does not wait for a reply.
            VPCommand_SetRelayState package = new VPCommand_SetRelayState(IP, state);
            VPClient.Writer.PushPackage(package);
        }

        #endregion

        #region VPLUpdate Implemintation

        public event Action UpdateStatusUpdated;
        public event Action UpdateProgressUpdated;

        private FirmwareUpdateStatus _updateStatus;
        /// <summary>
        /// The setter raises UpdateStatusUpdated on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public FirmwareUpdateStatus UpdateStatus
        {
            get { return _updateStatus; }
            set {
                _updateStatus = value;
                UpdateStatusUpdated?.Invoke();
            }
        }

        private double _updateProgress = 0;
        /// <summary>
        /// Like UpdateStatus, every assignment raises UpdateProgressUpdated.
        /// </summary>
        public double UpdateProgress
        {
            get { return _updateProgress; }
            set
            {
                _updateProgress = value;
                UpdateProgressUpdated?.Invoke();
            }
        }

        public string AvailableFirmwareVersion
        {
            get 
            {
                // The firmware updater is queried each time the property is read; no result is
                // cached here.
                FirmwarePack fw = VPClient.DeviceFirmwareUpdater.GetFirmware(this);
                if (fw == null)
                {
                    return null;
                }
                else
                {
                    return $"{fw.Header.FirmwareVersion[0]}.{fw.Header.FirmwareVersion[1]}.{fw.Header.FirmwareVersion[2]}.{fw.Header.FirmwareVersion[3]}";
                }
            }
        }

        public void UpdateFirmware()
        {
       
            // now it's time for the user to reset, we will do it automaticly... leting that take effect
            UpdateStatus = FirmwareUpdateStatus.Updating;
            // Status and progress are reset before the force-boot command is queued, so listeners
            // see Updating with 0 progress first.
            UpdateProgress = 0;
            JumpToBootLoader();
        }
        public void SpinUpdate()
        {
            // Repeated calls resend the force-boot command at most once every 5 seconds. For
            // example, after a jump at 0 s, calls at 2 s and 4 s send nothing, and a call at 6 s
            // sends the command and restarts the interval. Because the timestamp starts at
            // DateTime.MinValue, the first call always sends.
            if (DateTime.Now - LastJumpTpBootloaderSent > TimeSpan.FromSeconds(5))
            {
                JumpToBootLoader();
            }
        }
        /// <summary>
        /// This uses local time from DateTime.Now and is set only by JumpToBootLoader.
        /// </summary>
        private DateTime LastJumpTpBootloaderSent;
        public void JumpToBootLoader()
        {
            // The timestamp is recorded before the package is pushed, so SpinUpdate measures from
            // the time of sending.
            LastJumpTpBootloaderSent = DateTime.Now;
            VPCommandRequest package = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_FORCE_BOOT, null);
            VPClient.Writer.PushPackage(package);
        }

        #endregion

        #region IDisposable Implemintation


        public override void Dispose()
        {
            // The base is disposed first, then every handler added in the constructor is removed,
            // including the reader subscription.
            base.Dispose();
            ConfiguredIpUpdated         -= UpdateConfigurationState;
            LongNameUpdated             -= UpdateConfigurationState;
            MacAddressUpdated           -= UpdateConfigurationState;
            SerialNumberUpdated         -= UpdateConfigurationState;
            ShortNameUpdated            -= UpdateConfigurationState;
            MacsOnSecoundaryPortUpdated -= UpdateConfigurationState;
            BootloaderVersionUpdated    -= UpdateConfigurationState;

            VPClient.Reader.packageReceived -= Reader_packageReceived;
        }

        #endregion

        #region ISaveModifiedIPCommand Implemintation

        /// <summary>
        /// This methodis for changing the device IP temporarly, after the device will reset it will go back to the
        /// original one.  (no need to add a sleep afterwards)
        /// </summary>
        /// <param name="address"></param>
        public void SetIpAddressTemp(IPAddress address)
        {
            // The request task starts at once, and the caller returns without waiting. A
            // background task blocks on the result instead.
            VPCommand_SaveModifiedIPRequest package = new VPCommand_SaveModifiedIPRequest(IP, address);
            var task = VPClient.Writer.PushPackageAndWaitForResponseWithRetries(package, TimeSpan.FromMilliseconds(500), 5);
            Task.Run(() =>
            {
                task.Wait();
                // A null result means no response arrived after the retries, and nothing further
                // happens.
                if(task.Result == null)
                {
                    return;
                }
                // Only an OK status clears the modified IP. In that case ConfiguredIpUpdated is
                // raised on the background thread, not the caller's.
                if ((task.Result as VPCommandSaveModifiedIPResponse).IPSaved == VPCommandSaveModifiedIPResponse.Status.OK)
                {
                    ClearModifiedIP();
                }
            });
        }

        // Clear the Modified IP
        public void ClearModifiedIP()
        {
            // Raising ConfiguredIpUpdated also reruns UpdateConfigurationState through its
            // subscription.
            ModifiedIP = null;
            ConfiguredIpUpdated?.Invoke();
        }

        #endregion

        #region ISetFactoryDefaultCommand Implemintation

        public void SetFactoryDefault()
        {
            // Sends the factory-default command with no acknowledgement or wait.
            VPCommand_SetFactoryDefault package = new VPCommand_SetFactoryDefault(IP);
            VPClient.Writer.PushPackage(package);
        }

        #endregion

    }
}
