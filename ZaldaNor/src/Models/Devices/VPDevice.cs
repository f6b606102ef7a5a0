/*
 * Keeps one networked device's identity, firmware data and sensor slots in step with packets from
 * the shared VPClient reader. The constructor subscribes to the reader and sends a device info
 * request. The info response sets the sensor count, which refills Sensors with null slots and
 * requests info for each one. Sensor info responses fill slots under SensorLock, value responses
 * update filled slots, and events report each change. Static factories pick a subclass from a
 * search response, and FromExistingDevice carries firmware update status into the replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using MathNet.Numerics.LinearAlgebra;
using ZaldaNor.Models.Devices.Legacy;
using ZaldaNor.Models.Devices.VPL;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Sensor;
using ZaldaNor.Packages;
using ZaldaNor.Packages.LegacyVPProtocol;
using ZaldaNor.Packages.LegacyVPProtocol.Response;
using ZaldaNor.Packages.Request;
using ZaldaNor.Packages.Response;

namespace ZaldaNor.Models.Devices
{
	//VPDevice
	public abstract class VPDevice : IDisposable
	{
		/// <summary>
		/// Guards the list swap in the SensorCount setter and the slot writes in
		/// SensorFromSensorInfoResponse; UpdateSensors and FetchSensorInfo read Sensors without
		/// taking it.
		/// </summary>
		private object SensorLock = new object();

		public IPAddress _modifiedIP;

		private ushort _firmwareBuild;

		private byte[] _firmwareVersion;

		/// <summary>
		/// Null until a device info response arrives; FetchSensorInfo returns early while it is
		/// null.
		/// </summary>
		private byte? _sensorCount;
		public abstract event Action ConfigurationFetchedUpdated;

		public event Action SensorsUpdated;
		public event Action TypeInfoUpdated;
		public event Action IPAddressUpdated;
		public ushort DeviceId { get; set; }
		public IPAddress IP { get; set; }
		public byte ProtocolVersion { get; set; }
		/// <summary>
		/// The setter raises IPAddressUpdated on every assignment, even when the address is
		/// unchanged.
		/// </summary>
		public IPAddress ModifiedIP { 
			get { 
				return _modifiedIP;
			}
			set { 
				_modifiedIP = value;
				IPAddressUpdated?.Invoke();
			}
		}

		/// <summary>
		/// Any status other than SS_FIRMWARE counts, including the initial SS_NA before a search
		/// response sets it.
		/// </summary>
		public bool IsInBootloader { 
			get { 
				return SearchStatus != VP_SEARCH_STATUS.SS_FIRMWARE;
			} 
		}

		/// <summary>
		/// Legacy subclasses give "major.minor" from their own version bytes; other devices add the
		/// build, so bytes {2,5} with build 17 give "2.5:17".
		/// </summary>
		public string FirmwareVersion
		{ 
			get {
				if(this is LegacyDevice) { 
					return $"{(this as LegacyDevice).FirmwareVersion[0]}.{(this as LegacyDevice).FirmwareVersion[1]}";
				}
				if (this is LegacyBootloaderDevice)
				{
					return $"{(this as LegacyBootloaderDevice).FirmwareVersion[0]}.{(this as LegacyBootloaderDevice).FirmwareVersion[1]}";
				}
				if (this is LegacyBootloaderV4Device)
				{
					return $"{(this as LegacyBootloaderV4Device).FirmwareVersion[0]}.{(this as LegacyBootloaderV4Device).FirmwareVersion[1]}";
				}
				if (_firmwareVersion == null) { 
					return "unknown";
				}
				return $"{_firmwareVersion[0]}.{_firmwareVersion[1]}:{_firmwareBuild}";
			}
		}
		public string Name { get; set; }
		public string SerialNumber { get; set; }
		public bool AreSensorInfoFetched { get; set; } = false;
		public bool IsTypeUpdated { get; set; }
		private byte? SensorCount
		{
			get
			{
				return _sensorCount;
			}
			set
			{
				// The flag is cleared first, and the new list holds one null per sensor so that
				// indexes match sensor ids: a count of 3 gives [null,null,null] and requests for
				// ids 0, 1 and 2. With a null count the lifted comparisons are false, so the list
				// stays empty and nothing is sent.
				this.AreSensorInfoFetched = false;
				_sensorCount = value;
				lock (this.SensorLock)
				{
					this.Sensors = new List<Sensor.Sensor>();
					for(int i = 0; i < this.SensorCount; i++)
					{
						this.Sensors.Add(null);
					}
					// The list was just refilled with nulls, so every slot gets a request; a
					// failed push is swallowed per sensor so the remaining requests are still
					// sent.
					for (byte i = 0; i < this.SensorCount; i++)
					{
						
						try
						{
							if(this.Sensors.Count > 0 && i < this.Sensors.Count && this.Sensors[i] == null)
							{ 
								VPSensorInfoRequest sensorInfoRequest = new VPSensorInfoRequest(this.IP, i);
								VPClient.Writer.PushPackage(sensorInfoRequest);
							}
						}
						catch (Exception)
						{ 
						
						}
					}

				}
			}
		}

		public int ConfigurationFetchCounter { get; set; } = 0;
		public DateTime LastSeen { get; set; } = DateTime.Now;
		public VP_SEARCH_STATUS SearchStatus { get; set; } = VP_SEARCH_STATUS.SS_NA;
		public List<Sensor.Sensor> Sensors { get; set; } = new List<Sensor.Sensor>();
		internal bool AutoUpdateSensor { get; set; } = true;


		/// <summary>
		/// Subscribing to the static reader keeps this device reachable and handling packets until
		/// Dispose unsubscribes it.
		/// </summary>
		internal VPDevice(IPAddress ip, ushort deviceId)
		{
			this.DeviceId = deviceId;
			this.IP = ip;
			VPClient.Reader.packageReceived += Reader_packageReceived;
			VPClient.Reader.legacyPackageReceived += Reader_legacyPackageReceived;
			this.FetchTypeInfo();
		}

		private void Reader_legacyPackageReceived(LegacyVPPackage obj)
		{
			// Legacy packets only refresh LastSeen, matched on the header's source address.
			if (obj.Header.SourceIP.Equals(IP))
			{ 
				LastSeen = DateTime.Now;
			}
		}

		/// <summary>
		/// Only slots that are still null are requested, so calling this again asks only for
		/// sensors whose info has not arrived.
		/// </summary>
		internal void FetchSensorInfo()
		{
			if (this.SensorCount == null)
			{
				return;
			}
			for (byte i = 0; i < this.SensorCount; i++)
			{
				if(this.Sensors[i] == null) { 
					VPSensorInfoRequest sensorInfoRequest = new VPSensorInfoRequest(this.IP, i);
					VPClient.Writer.PushPackage(sensorInfoRequest);
				}
			}
		}

		/// <summary>
		/// Requests the values of ids 0 to count-1 in one package; with a null SensorCount the loop
		/// does not run and an empty id list is sent.
		/// </summary>
		internal void FetchSensorUpdate()
		{
			List<byte> sensorIds = new List<byte>();
			for(int i = 0; i < this.SensorCount; i++)
			{
				sensorIds.Add((byte)i);
			}

			VPSensorValueRequest sensorValueRequest = new VPSensorValueRequest(this.IP, sensorIds);
			VPClient.Writer.PushPackage(sensorValueRequest);

		}

		internal void FetchTypeInfo()
		{
			VPDeviceInfoRequest deviceInfoRequest = new VPDeviceInfoRequest(this.IP);
			VPClient.Writer.PushPackage(deviceInfoRequest);

		}

		/// <summary>
		/// Packets from other addresses are ignored. The value response is tested outside the info
		/// chain, and any packet from this address refreshes LastSeen.
		/// </summary>
		void Reader_packageReceived(VPPackage obj)
		{
			if (obj.From.Equals(this.IP))
			{
				if (obj is VPDeviceInfoResponse)
				{
					this.UpdateFromTypeInfo(obj as VPDeviceInfoResponse);
				}
				else if (obj is VPSensorInfoResponse)
				{
					this.SensorFromSensorInfoResponse(obj as VPSensorInfoResponse);
				}
				if (obj is VPSensorValueResponse)
				{
					this.UpdateSensors(obj as VPSensorValueResponse);
				}
				LastSeen = DateTime.Now;
			}
		}

		/// <summary>
		/// Values for ids past the list, or for slots whose info has not arrived yet, are dropped;
		/// SensorsUpdated is raised even when nothing changed.
		/// </summary>
		private void UpdateSensors(VPSensorValueResponse response)
		{
			foreach (var newSensorValue in response.SensorValues)
			{
				if (newSensorValue.SensorId < this.Sensors.Count)
				{
					if (this.Sensors[newSensorValue.SensorId] != null)
					{
						this.Sensors[newSensorValue.SensorId].CurrentValue = newSensorValue.CurrentValue;
						this.Sensors[newSensorValue.SensorId].MinValue = newSensorValue.MinValue;
						this.Sensors[newSensorValue.SensorId].MaxValue = newSensorValue.MaxValue;
					}
				}
			}
			this.SensorsUpdated?.Invoke();
		}

		private void SensorFromSensorInfoResponse(VPSensorInfoResponse response)
		{
			// Responses whose id falls outside the list are ignored, e.g. id 3 when there are 3
			// slots.
			if (this.Sensors == null || this.Sensors.Count == 0 || response.SensorId > this.Sensors.Count - 1)
			{
				return;
			}
			int missingSensors = -1;
			lock (this.SensorLock)
			{
				// A fresh Sensor replaces the slot, with a current value of 0 until the next value
				// response.
				this.Sensors[response.SensorId] = new Sensor.Sensor
				{
					Name = response.Name,
					CurrentValue = 0f,
					NormalRange = (response.MinNormal, response.MaxNormal),
					Range = (response.MinValue, response.MaxValue),
				};

				if(this.Sensors.Where(o => o == null).Count() == 0)
				{ 
					AreSensorInfoFetched = true;
				}
				missingSensors = this.Sensors.Where(o => o == null).Count();
			}
			// Subscribers get SensorsUpdated after every info response, and one extra time when
			// this response filled the last empty slot.
			if(missingSensors == 0)
			{ 
				this.AreSensorInfoFetched = true;
				this.SensorsUpdated?.Invoke();
			}
			this.SensorsUpdated?.Invoke();
		}

		private void UpdateFromTypeInfo(VPDeviceInfoResponse devInfo)
		{
			this.Name = devInfo.Name;
			this._firmwareVersion = devInfo.FirmwareVersion;
			this._firmwareBuild = devInfo.FirmwareVersionBuild;
			this.SerialNumber = devInfo.SerialNumber;
			// Assigning SensorCount resets every slot and sends new info requests, so a repeated
			// info response discards sensors that were already fetched.
			this.SensorCount = devInfo.SensorCount;
			this.IsTypeUpdated = true;
			this.TypeInfoUpdated?.Invoke();
		}

		internal static VPDevice FromSearchResponse(VPSearchResponse resp)
		{
			VPDevice dev;

			// The status flag chooses between firmware classes and the bootloader class; the type
			// id then picks the class.
			if (resp.Header.StatusFlag == VP_SEARCH_STATUS.SS_FIRMWARE)
			{
				switch ((VP_Device_Types)resp.DeviceTypeId)
				{
					case VP_Device_Types.VPL_RD:
						dev = new VPLRnd(resp);
						break;
					case VP_Device_Types.VPL1220:
						dev = new VPL1220(resp);
						break;
					case VP_Device_Types.VPL610:
						dev = new VPL610(resp);
						break;
					case VP_Device_Types.VPL305:
						dev = new VPL305(resp);
						break;
					// PowerDataJoiner and MPD both map to the managed joiner class; unlisted ids
					// are logged and wrapped in VPUnknown.
					case VP_Device_Types.PowerDataJoiner:
						dev = new VPManagedPowerDataJoiner(resp);
						break;
					case VP_Device_Types.MPD:
						dev = new VPManagedPowerDataJoiner(resp);
						break;
					default:
						Console.WriteLine("Non implemented vp type {0}", resp.DeviceTypeId);
						dev = new VPUnknown(resp);
						break;
				}
			}
			else
			{
				// These types, the power data joiners among them, share the bootloader class; any
				// other type not running firmware becomes VPUnknown.
				switch ((VP_Device_Types)resp.DeviceTypeId)
				{
					case VP_Device_Types.VPL_RD:
					case VP_Device_Types.VPL1220:
					case VP_Device_Types.VPL610:
					case VP_Device_Types.PowerDataJoiner:
					case VP_Device_Types.MPD:
						dev = new VPLBootloader(resp);
						break;
					default:
						Console.WriteLine("Non implemented vp type {0}", resp.DeviceTypeId);
						dev = new VPUnknown(resp);
						break;
				}
			}
			// Set after construction, so subclass constructors still see the default
			// ProtocolVersion and SearchStatus.
			dev.ProtocolVersion = resp.Header.Version;
			dev.SearchStatus = resp.Header.StatusFlag;
			return dev;
		}
		internal static VPDevice FromSearchResponse(LegacyVPSearchResponse resp)
		{
			// Legacy bootloaders with a major version of 4 or higher use the V4 class. Only
			// non-bootloader legacy devices are given SS_FIRMWARE here.
			if (resp.DeviceType == (byte)SGMDDP_SourceTypes.Bootloader)
			{
				//VP-Bootloader found
				if (resp.FirmwareVersionHi >= 4)
				{
					return new LegacyBootloaderV4Device(resp);
				}
				else
				{
					return new LegacyBootloaderDevice(resp);

				}
			}
			else
			{
				//VPL legacy is device
				return new LegacyDevice(resp) { SearchStatus = VP_SEARCH_STATUS.SS_FIRMWARE };
			}
		}
		/// <summary>
		/// Always builds a new device object and does not dispose the old one. When both support
		/// updates, Updating carries over and WaitingForReboot becomes Done, because the device has
		/// answered a search again. Other statuses keep the new object's default.
		/// </summary>
		internal static VPDevice FromExistingDevice(VPDevice oldDev, VPSearchResponse searchResponse)
		{
			var resultingDev = VPDevice.FromSearchResponse(searchResponse);
			if (oldDev is IUpdateFirmware && resultingDev is IUpdateFirmware)
			{
				switch ((oldDev as IUpdateFirmware).UpdateStatus)
				{
					case FirmwareUpdateStatus.Updating:
						(resultingDev as IUpdateFirmware).UpdateStatus = FirmwareUpdateStatus.Updating;
						break;
					case FirmwareUpdateStatus.WaitingForReboot:
						(resultingDev as IUpdateFirmware).UpdateStatus = FirmwareUpdateStatus.Done;
						break;
				}
			}

			return resultingDev;
		}
		/// <summary>
		/// Follows the same status carry-over as the overload above, but builds the new object from
		/// a legacy search response.
		/// </summary>
		internal static VPDevice FromExistingDevice(VPDevice oldDev, LegacyVPSearchResponse searchResponse)
		{
			var resultingDev = VPDevice.FromSearchResponse(searchResponse);
			if (oldDev is IUpdateFirmware && resultingDev is IUpdateFirmware)
			{
				switch ((oldDev as IUpdateFirmware).UpdateStatus)
				{
					case FirmwareUpdateStatus.Updating:
						(resultingDev as IUpdateFirmware).UpdateStatus = FirmwareUpdateStatus.Updating;
						break;
					case FirmwareUpdateStatus.WaitingForReboot:
						(resultingDev as IUpdateFirmware).UpdateStatus = FirmwareUpdateStatus.Done;
						break;
				}
			}

			return resultingDev;
		}

		public abstract bool IsConfigurationFetched { get; internal set; }

		/// <summary>
		/// Unsubscribes the device from the shared reader; each override calls it, so a removed or
		/// replaced device no longer handles packets.
		/// </summary>
		public virtual void Dispose()
		{
			VPClient.Reader.packageReceived -= Reader_packageReceived;
			VPClient.Reader.legacyPackageReceived -= Reader_legacyPackageReceived;
		}
	}



}
