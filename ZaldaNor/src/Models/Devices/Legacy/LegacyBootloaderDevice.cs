/*
 * Runs a block-by-block firmware transfer to a legacy bootloader and takes the device's identity
 * from the search response that found it. UpdateFirmware only arms the transfer. The first
 * SpinUpdate then sends block 0, and each firmware response from this device's IP moves
 * PackageToSend to the block the device asks for, sending it at once when it acknowledges the
 * previous one. Later SpinUpdate calls resend the current block once a second has passed without
 * an acknowledgement. The image, its byte sum and the block count are fetched or computed once and
 * then cached.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Linq;
using ZaldaNor.Models.Firmwares;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Packages.LegacyVPProtocol;
using ZaldaNor.Packages.LegacyVPProtocol.Request;
using ZaldaNor.Packages.LegacyVPProtocol.Response;

namespace ZaldaNor.Models.Devices.Legacy
{
  public class LegacyBootloaderDevice:VPDevice, IUpdateFirmware, IResetDeviceCommand
  {
    /// <summary>
    /// Set only when a response acknowledges the block just sent, and SpinUpdate measures its
    /// one-second resend window from it. Until the first acknowledgement it holds its default, so
    /// the call right after the first SpinUpdate resends block 0.
    /// </summary>
    DateTime LastPackageReceived;

    internal LegacyBootloaderDevice(LegacyVPSearchResponse resp):base(resp.Header.SourceIP, resp.DeviceType)
    {
      IsConfigurationFetched = true;
      AreSensorInfoFetched = true;
      DeviceType = (SGMDDP_SourceTypes)resp.DeviceType;

      Mac = new PhysicalAddress(resp.Mac);
      FirmwareVersion[0] = resp.FirmwareVersionHi;
      FirmwareVersion[1] = resp.FirmwareVersionLow;
      Name = Encoding.ASCII.GetString(resp.Shortname);
      VPClient.Reader.legacyPackageReceived += Reader_legacyPackageReceived;


    }

    /// <summary>
    /// Example with 79 blocks: after block 3 is sent, NextPacket 4 counts as an acknowledgement and
    /// block 4 goes out from here. NextPacket 3 only sets PackageToSend back to 3, and SpinUpdate
    /// resends it. NextPacket 78, the last index, sets FirmwareTransfered without sending, and 255
    /// sets Done; both return before progress is updated.
    /// </summary>
    private void Reader_legacyPackageReceived(LegacyVPPackage obj)
    {
      if (this.UpdateStatus != FirmwareUpdateStatus.Updating)
      {
        return;
      }

      if (!obj.Header.SourceIP.Equals(IP))
      {
        //Not interested in this
        return;
      }
      else if(obj is LegacyFirmwarePackageResponse)
      {
        bool WasAcknowledged = false;
        if((this.PackageToSend) + 1 == (obj as LegacyFirmwarePackageResponse).NextPacket)
        {

          WasAcknowledged = true;
          LastPackageReceived = DateTime.Now;
        }

        this.PackageToSend = (obj as LegacyFirmwarePackageResponse).NextPacket;

        if(this.PackageToSend == (this.TotalPackets - 1)) // packages start on 0 so that the 80th package is actually 79. 
        {
          this.UpdateStatus = FirmwareUpdateStatus.FirmwareTransfered;

          return;
        }else if(this.PackageToSend == 255)
        {
          this.UpdateStatus = FirmwareUpdateStatus.Done;
          return;
        }

        // Share of blocks passed, e.g. 39 of 79 gives about 49.4.
        this.UpdateProgress = (((double)this.PackageToSend / this.TotalPackets) * 100);

        if (WasAcknowledged)
        {
          this.SendFirmwareUpdate();
        }
        
      }
    }


    #region Public Properties
    public event Action UpdateStatusUpdated;
    public event Action UpdateProgressUpdated;
    public override event Action ConfigurationFetchedUpdated;


    private FirmwareUpdateStatus _updateStatus;

    public FirmwareUpdateStatus UpdateStatus
    {
      get => _updateStatus;
      set
      {
        if (_updateStatus != value)
        {
          _updateStatus = value;
          UpdateStatusUpdated?.Invoke();
        }
      }
    }

    private double _updateProgress;

    public double UpdateProgress
    {
      get => _updateProgress;
      set
      {
        _updateProgress = value;
        UpdateProgressUpdated?.Invoke();
      }
    } 


    public SGMDDP_SourceTypes DeviceType { get; set; }
    public PhysicalAddress Mac { get; set; }
    public byte[] FirmwareVersion { get; set; }=new byte[2];
    public override bool IsConfigurationFetched { get; internal set; } = true;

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

    #endregion
    private bool FirstRun = true;
    /// <summary>
    /// Only resets state, and nothing is sent until SpinUpdate runs. The cached image, sum and
    /// block count are kept, so later updates on this instance reuse them.
    /// </summary>
    public void UpdateFirmware()
    {
      this.FirstRun = true;
      this.PackageToSend = 0;
      this.UpdateStatus = FirmwareUpdateStatus.Updating;
    }

    private FirmwarePack _firmware;
    private uint? _firmCrc;


    /// <summary>
    /// A null result is not cached, so the updater is asked again on the next access.
    /// </summary>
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

    /// <summary>
    /// A plain sum of every image byte rather than a polynomial CRC, e.g. bytes 16, 32 and 255 give
    /// 303.
    /// </summary>
    uint FirmCRC
    {

      get
      {
        if (!_firmCrc.HasValue)
        {
          _firmCrc = 0;
          for (int i = 0; i < Firmware.Data.Length; i++)
          {
            _firmCrc += Firmware.Data.Data[i];
          }
        }
        return _firmCrc.Value;
      }
    }



    byte PackageToSend;
    DateTime lastFinalPackageSent;
    /// <summary>
    /// 512-byte blocks, rounded up: 1024 bytes give 2 and 1025 give 3.
    /// </summary>
    byte TotalPackets
    {
      get
      {
        if (!_totalPackages.HasValue)
        {
          _totalPackages = (byte)(Firmware.Data.Length / 512);
          if (Firmware.Data.Length % 512 > 0)
          {
            _totalPackages++;
          }
        }
        return _totalPackages.Value;
      }
    }

    byte? _totalPackages;


    /// <summary>
    /// Does not look at UpdateStatus itself. After the first call it acts only when no
    /// acknowledgement has come for over a second.
    /// </summary>
    public void SpinUpdate()
    {
      if (FirstRun)
      {
        SendFirmwareUpdate();
        FirstRun = false;
      }
      else
      {
        if (DateTime.Now - LastPackageReceived > TimeSpan.FromSeconds(1))
        {
          SendFirmwareUpdate();
        }
      }
    }

    /// <summary>
    /// Any failure while building or pushing is written to the console and swallowed, so the block
    /// goes out again only through SpinUpdate's timer.
    /// </summary>
    private void SendFirmwareUpdate()
    {
      if (Firmware == null)
      {
        return;
      }
      if (this.PackageToSend == this.TotalPackets)
      {
        //The last response will say that we are done, this is just in case if they never sent it.
        UpdateStatus = FirmwareUpdateStatus.FirmwareTransfered;
        return;
      }
      try
      {
        var FirmwarePackage = new LegacyFirmwarePackageRequest(IP, this.Mac);

        FirmwarePackage.Data = new byte[512];
        FirmwarePackage.DataCRC = 0;

        // Bytes that are not filled stay 0xFF. Block 2 of an 1100-byte image copies 76 bytes from
        // offset 1024 and keeps 436 padding bytes, which the block checksum below also sums.
        for (int i = 0; i < 512; i++)
        {
          FirmwarePackage.Data[i] = 255;
        }

        FirmwarePackage.FirmwareCRC = FirmCRC;
        FirmwarePackage.TotalLength = this.Firmware.Data.Length;
        FirmwarePackage.TotalPackets = TotalPackets;
        FirmwarePackage.CurrentPacket = this.PackageToSend;
        for (int i = 0; i < 512; i++)
        {
          try
          {
            FirmwarePackage.Data[i] = this.Firmware.Data.Data[(i + (this.PackageToSend * 512))];
          }
          catch (ArgumentOutOfRangeException e)
          {
            break;
          }
        }
        for (int i = 0; i < 512; i++)
        {
          FirmwarePackage.DataCRC += FirmwarePackage.Data[i];
        }
        VPClient.Writer.PushPackage(FirmwarePackage);

      }
      catch (Exception exc)
      {
        Console.WriteLine("Firmware packet {0} could not be sent: {1}", this.PackageToSend, exc);
      }
    }

    /// <summary>
    /// Sends the same request as SendFirmwareUpdate for the current PackageToSend. It checks the
    /// image end before indexing, ignores UpdateStatus and the block count, and lets exceptions
    /// propagate.
    /// </summary>
    public void SendFinalPackage()
    {

      // Throttled to one send per five seconds, since Reset may be called repeatedly; nothing is
      // sent without a firmware image.
      if (Firmware == null || DateTime.Now - this.lastFinalPackageSent < TimeSpan.FromSeconds(5))
      {
        return;
      }

      // Stamped before the request is built, so a send that throws still counts toward the
      // throttle.
      lastFinalPackageSent = DateTime.Now;
      //Wait 5 seconds before we do this again.

      var FirmwarePackage = new LegacyFirmwarePackageRequest(IP, this.Mac);
      FirmwarePackage.Data = new byte[512];
      FirmwarePackage.DataCRC = 0;

      for (int i = 0; i < 512; i++)
      {
        FirmwarePackage.Data[i] = 255;
      }

      FirmwarePackage.FirmwareCRC = FirmCRC;
      FirmwarePackage.TotalLength = this.Firmware.Data.Length;
      FirmwarePackage.TotalPackets = TotalPackets;
      FirmwarePackage.CurrentPacket = this.PackageToSend;
      

      for (int i = 0; i < 512; i++)
      {
        try
        {
          // With 1100 bytes and block 2, i = 76 reaches index 1100, past the last index 1099, and
          // the copy stops.
          if (i + (this.PackageToSend * 512) > (this.Firmware.Data.Data.Count) - 1)
          {
            break;
          }
          FirmwarePackage.Data[i] = this.Firmware.Data.Data[(i + (this.PackageToSend * 512))];
        }
        catch (ArgumentOutOfRangeException e)
        {
          break;
        }
      }
      for (int i = 0; i < 512; i++)
      {
        FirmwarePackage.DataCRC += FirmwarePackage.Data[i];
      }
      VPClient.Writer.PushPackage(FirmwarePackage);
    }
    

    /// <summary>
    /// A reset is a resend of the current block through SendFinalPackage, subject to its
    /// five-second throttle.
    /// </summary>
    public void Reset()
    {
      this.SendFinalPackage();
    }

    /// <summary>
    /// Removing the subscription stops the reader from calling this instance after disposal.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      VPClient.Reader.legacyPackageReceived -= Reader_legacyPackageReceived;
    }
  }
}
