/*
 * Updates a VPL bootloader through a command-driven exchange of variable-length chunks.
 * UpdateFirmware sets Updating, the first SpinUpdate sends a clear-flash command, and its
 * confirmation starts the data at offset 0. Each bootloader response moves the offset to its own
 * StartAdr plus DataLength and triggers the next chunk of up to 1000 bytes. Once the offset
 * reaches the image length, the length and CRC are sent, and their confirmation sets
 * FirmwareTransfered. No timer resends lost chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldaNor.Models.Firmwares;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Packages;
using ZaldaNor.Packages.Request;
using ZaldaNor.Packages.Response;

namespace ZaldaNor.Models.Devices.VPL
{
  internal class VPLBootloader:VPDevice, IUpdateFirmware, IResetDeviceCommand
  {
    
    public VPLBootloader(VPSearchResponse resp) : base(resp.From, resp.DeviceTypeId)
    {
      VPClient.Reader.packageReceived += Reader_FirmwarePackageReceived;
    }

    private FirmwareUpdateStatus _updateStatus;
    private double _updateProgress;
    private FirmwarePack _firmware;

    /// <summary>
    /// Offset of the next chunk, taken from the device's response rather than from what was sent.
    /// </summary>
    private uint FirmwareUpdateCurrentPackagetStart = 0;


    /// <summary>
    /// Always reports true, and assignments are ignored.
    /// </summary>
    public override bool IsConfigurationFetched
    {
      get
      {
        return true;
      }

      internal set
      {
        return;
      }
    }
    

    public override event Action ConfigurationFetchedUpdated;
    public event Action UpdateStatusUpdated;
    public event Action UpdateProgressUpdated;

    /// <summary>
    /// Raises the event on every assignment, even with an unchanged value. Moving from Done to None
    /// first reboots the device through Reset.
    /// </summary>
    public FirmwareUpdateStatus UpdateStatus
    {
      get => _updateStatus;
      set
      {
        if (UpdateStatus == FirmwareUpdateStatus.Done && value == FirmwareUpdateStatus.None)
        {
          this.Reset();
        }
        _updateStatus = value;
        UpdateStatusUpdated?.Invoke();
      }
    }

    public double UpdateProgress
    {
      get => _updateProgress;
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
        var firmware = VPClient.DeviceFirmwareUpdater.GetFirmware(this);
        if (firmware == null)
        {
          return null;
        }
        return $"{firmware.Header.FirmwareVersion[0]}.{firmware.Header.FirmwareVersion[1]}.{firmware.Header.FirmwareVersion[2]}.{firmware.Header.FirmwareVersion[3]}";
      }

    }
    FirmwarePack Firmware
    {
      get
      {
        if (_firmware == null)
        {
          _firmware = VPClient.DeviceFirmwareUpdater.GetFirmware(this);
        }
        return _firmware;
      }
    }

    private DateTime UpdateTimeOut { get; set; }

    
    /// <summary>
    /// Example with a 2500-byte image: StartAdr 0 and DataLength 1000 move the offset to 1000 and
    /// send the next chunk. StartAdr 2000 and DataLength 500 reach 2500, set progress to 100 and
    /// send the length and CRC.
    /// </summary>
    private void Reader_FirmwarePackageReceived(VPPackage obj)
    {
      if (UpdateStatus != FirmwareUpdateStatus.Updating)
      { 
        return;
      }

      if (!obj.From.Equals(IP))
      {
        //Not interested in this

        return;
      }

      if (obj is VPBootloaderResponse)
      {
        UpdateTimeOut = DateTime.Now;

        var response = obj as VPBootloaderResponse;
        FirmwareUpdateCurrentPackagetStart = response.StartAdr + response.DataLength;


        if (FirmwareUpdateCurrentPackagetStart >= Firmware.Data.Length)
        {
          this.UpdateProgress = 100;
          this.SendCRCSize();          
        }
        else
        {
          this.SendFirmwareData();
        }
      }
      else if (obj is ZaldaNor.Packages.Response.CommandResponses.VPCommandClearFlashResponse)
      {
        Console.WriteLine("Received Clear flash confirmation");
        this.SendFirmwareData();
      }

      else if (obj is ZaldaNor.Packages.Response.CommandResponses.VPCommandStoreFlashCRCSizeResponse)
      {
        Console.WriteLine("Received crc size confiration");
        this.UpdateStatus = FirmwareUpdateStatus.FirmwareTransfered;
      }
    }

    enum UpdateStates
    {
      Clearing_Flash, Writing_Firmware, Crc_Size_Send, Reboot, None 

    }
    private bool FirstRun = true;

    public void UpdateFirmware()
    {
      this.FirstRun = true;
      this.FirmwareUpdateCurrentPackagetStart = 0;
      this.UpdateStatus = FirmwareUpdateStatus.Updating;
    }

    /// <summary>
    /// Sends only the clear-flash command, then does nothing on later calls.
    /// </summary>
    public void SpinUpdate()
    {
      if (FirstRun)
      {
        Console.WriteLine("Running first run update");
        this.SendClearFlash();
        FirstRun = false;
      }
    }

    
    /// <summary>
    /// Progress is set from the offset before sending, e.g. 2000 of 2500 gives 80. The chunk is
    /// 1000 bytes or whatever remains, here 500, and nothing remaining sends the length and CRC
    /// instead.
    /// </summary>
    private void SendFirmwareData()
    {
      VPBootloaderRequest vbr = new VPBootloaderRequest(IP);
      var datalen = (int)(Firmware.Data.Length);
      int left = 1000;

      if (FirmwareUpdateCurrentPackagetStart + 1000 > (datalen))
      {
        left = (datalen) - (int)FirmwareUpdateCurrentPackagetStart;
      }

      this.UpdateProgress = ((double)FirmwareUpdateCurrentPackagetStart / Firmware.Data.Length * 100);

      if (left == 0)
      {
        this.UpdateProgress = 100;

        this.SendCRCSize();
        return;
      }

      vbr.Data = Firmware.Data.Data.Skip((int)FirmwareUpdateCurrentPackagetStart).Take(left).ToList();


      vbr.DataLength = (ushort)(vbr.Data.Count());
      vbr.StartAdr = FirmwareUpdateCurrentPackagetStart;

      VPClient.Writer.PushPackage(vbr);

      Console.WriteLine("SendFirmwareData startADr = " + vbr.StartAdr + " vbr.DataLength = "+vbr.DataLength);
    }

    /// <summary>
    /// The payload is the image length followed by the image's own Crc, not the byte sum used by
    /// the legacy devices.
    /// </summary>
    private void SendCRCSize()
    {
      
      var data = new List<byte>();

      // BitConverter writes in the machine's byte order.
      data.AddRange(BitConverter.GetBytes(Firmware.Data.Length));
      data.AddRange(BitConverter.GetBytes(Firmware.Data.Crc));

      VPCommandRequest vps = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_STORE_FLASH_CRC_SIZE, data.ToArray());
      VPClient.Writer.PushPackage(vps);

      Console.WriteLine("Sending crc and size");
    }

    private void SendClearFlash()
    {
        VPCommandRequest vcr = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_CLEAR_FLASH, null);

        VPClient.Writer.PushPackage(vcr);
    }

    /// <summary>
    /// Sends a reboot command with no payload.
    /// </summary>
    public void Reset()
    {

      VPCommandRequest vps = new VPCommandRequest(IP, VP_COMMAND_TYPES.CT_REBOOT, null);
      VPClient.Writer.PushPackage(vps);
    }

    public override void Dispose()
    {
      base.Dispose();
      VPClient.Reader.packageReceived -= Reader_FirmwarePackageReceived;
    }
  }
}
