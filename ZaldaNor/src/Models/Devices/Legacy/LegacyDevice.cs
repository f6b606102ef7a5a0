/*
 * Models a device built from a legacy search response: its type, MAC, two-part firmware version
 * and name are set once in the constructor, and its configuration counts as already fetched. A
 * firmware update starts by sending a reset command through the shared client writer; SpinUpdate
 * sends that command again once more than five seconds have passed. The pixel override keeps the
 * colour, the mode and an enabled flag locally. Each of their setters raises the change event and
 * then sends the colour, but a packet goes out only while the override is enabled.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using ZaldaNor.Models.Firmwares;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Packages.LegacyVPProtocol;
using ZaldaNor.Packages.LegacyVPProtocol.Request;
using ZaldaNor.Packages.LegacyVPProtocol.Response;

namespace ZaldaNor.Models.Devices.Legacy
{
    public class LegacyDevice : VPDevice, IUpdateFirmware, IOverridePixelDataCommand
    {
        /// <summary>
        /// Time of the last reset command, checked by SpinUpdate. It starts at DateTime.MinValue,
        /// so the first SpinUpdate call sends at once.
        /// </summary>
        DateTime LastSendRebootCommand;

        #region device properties

        public SGMDDP_SourceTypes DeviceType { get; set; }
        public PhysicalAddress Mac { get; set; }

        // [0] -> Major, [1] -> Minor
        public byte[] FirmwareVersion { get; set; } = new byte[2];

        public override bool IsConfigurationFetched { get; internal set ; } = true;

        public override event Action ConfigurationFetchedUpdated;

        #endregion

        #region construct

        /// <summary>
        /// Name is the ASCII decoding of the whole Shortname array, with nothing trimmed.
        /// </summary>
        internal LegacyDevice(LegacyVPSearchResponse resp) : base(resp.Header.SourceIP, resp.DeviceType)
        {
            IsConfigurationFetched = true;
            AreSensorInfoFetched = true;
            DeviceType = (SGMDDP_SourceTypes)resp.DeviceType;
            Mac = new PhysicalAddress(resp.Mac);

            FirmwareVersion[0] = resp.FirmwareVersionHi;
            FirmwareVersion[1] = resp.FirmwareVersionLow;

            Name = Encoding.ASCII.GetString(resp.Shortname);
        }

        #endregion

        #region Update Firmware Implementations

        FirmwareUpdateStatus _updateStatus;
        double _updateProgress;


        public event Action UpdateStatusUpdated;
        public event Action UpdateProgressUpdated;

        public FirmwareUpdateStatus UpdateStatus
        {
            get { return _updateStatus; }
            set
            {
                _updateStatus = value;
                UpdateStatusUpdated?.Invoke();
            }
        }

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
                var available = VPClient.DeviceFirmwareUpdater.GetFirmware(this);
                if (available == null)
                    return null;

                return $"{available.Header.FirmwareVersion[0]}.{available.Header.FirmwareVersion[1]}.{available.Header.FirmwareVersion[2]}.{available.Header.FirmwareVersion[3]}";
            }
        }

        /// <summary>
        /// Status and progress are set before the reset command goes out, so listeners see the
        /// update begin; nothing in this class advances the progress past 0.
        /// </summary>
        public void UpdateFirmware()
        {
            UpdateStatus = FirmwareUpdateStatus.Updating;
            UpdateProgress = 0;

            JumpToBootLoader();
        }

        public void SpinUpdate()
        {
            // A reset is sent again only when more than five seconds have passed since the last
            // one; calls made within that window send nothing.
            if(DateTime.Now - LastSendRebootCommand > TimeSpan.FromSeconds(5))
            {
                JumpToBootLoader();
            }           
        }

        void JumpToBootLoader()
        {
            // Stamped before sending, so SpinUpdate's five-second window is measured from this
            // send.
            LastSendRebootCommand = DateTime.Now;
            Console.WriteLine("Jumping to bootlaoder");
            // 64-byte payload, all zero except the first byte, which is 1.
            byte[] data = new byte[64];
            data[0] = 1;

            // The command is addressed by both IP and MAC.
            LegacyCommandRequest command = new LegacyCommandRequest(this.IP, this.Mac, Commands.ResetFixture, data);

            VPClient.Writer.PushPackage(command);
        }

        #endregion

        #region Override Pixel Data

        bool _isOverridePixelDataEnabled = false;
        (ushort, ushort, ushort) _overridePixelData = (0, 0, 0);
        OverridePixelDataMode _overridePixelDataMode = OverridePixelDataMode.Default;

        public event Action OverridePixelDataUpdated;

        public bool IsOverridePixelDataEnabled
        {
            get { return _isOverridePixelDataEnabled; }
            set
            {
                _isOverridePixelDataEnabled = value;
                OverridePixelDataUpdated?.Invoke();
                SendOverridePixelData();
            }
        }

        public (ushort R, ushort G, ushort B) OverridePixelData
        {
            get { return _overridePixelData; }
            set
            {
                _overridePixelData = value;
                OverridePixelDataUpdated?.Invoke();
                SendOverridePixelData();
            }
        }

        public OverridePixelDataMode OverridePixelDataMode
        {
            get { return _overridePixelDataMode; }
            set
            {
                _overridePixelDataMode = value;
                OverridePixelDataUpdated?.Invoke();
                SendOverridePixelData();
            }
        }

        public void SendOverridePixelData()
        {
            // The legacy packet carries no enabled flag, so nothing is sent while override is off.
            if (!IsOverridePixelDataEnabled)
                return;
            // Sends the three colour values in R, G, B order; the override mode is not part of
            // this packet.
            var package = new LegacyOverridePixelRequest(IP, Mac, (OverridePixelData.Item1, OverridePixelData.Item2, OverridePixelData.Item3));
            VPClient.Writer.PushPackage(package);
        }
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
