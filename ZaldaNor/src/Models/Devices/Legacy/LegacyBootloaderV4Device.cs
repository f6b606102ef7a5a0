/*
 * Drives a legacy bootloader through the same 512-byte block transfer and can also ask the device
 * for its configured device type. FetchBootloaderConfiguredType sends the request, and the reader
 * handler stores the answer, marks configuration fetched and raises ConfigurationFetchedUpdated.
 * For an update, UpdateFirmware arms the state, the first SpinUpdate sends block 0, and firmware
 * responses move PackageToSend and trigger the next block. SpinUpdate resends after a second
 * without an acknowledgement. Handler and sender share PackageToSend, LastPackageReceived and
 * FirstRun, and the image, its byte sum and the block count are cached per instance.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Linq;
using ZaldaNor.Models.Firmwares;
using ZaldaNor.Models.Interfaces;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Models.Interfaces.Configurations;
using ZaldaNor.Packages.LegacyVPProtocol;
using ZaldaNor.Packages.LegacyVPProtocol.Request;
using ZaldaNor.Packages.LegacyVPProtocol.Response;

namespace ZaldaNor.Models.Devices.Legacy
{
  public class LegacyBootloaderV4Device:VPDevice, IUpdateFirmware, IResetDeviceCommand, IBootloaderConfiguredType
  {
    /// <summary>
    /// Set only on acknowledgements; SpinUpdate resends once more than a second has passed since
    /// this time.
    /// </summary>
    DateTime LastPackageReceived;

    /// <summary>
    /// Leaves IsConfigurationFetched at false, so configuration counts as fetched only after a
    /// configured-type response arrives.
    /// </summary>
    internal LegacyBootloaderV4Device(LegacyVPSearchResponse resp):base(resp.Header.SourceIP, resp.DeviceType)
    {
      AreSensorInfoFetched = true;
      DeviceType = (SGMDDP_SourceTypes)resp.DeviceType;

      Mac = new PhysicalAddress(resp.Mac);
      FirmwareVersion[0] = resp.FirmwareVersionHi;
      FirmwareVersion[1] = resp.FirmwareVersionLow;
      Name = Encoding.ASCII.GetString(resp.Shortname);
      VPClient.Reader.legacyPackageReceived += Reader_legacyPackageReceived;

    }

    /// <summary>
    /// Filters by source IP first. Configured-type responses are then handled whatever the update
    /// state, while firmware responses count only during Updating.
    /// </summary>
    private void Reader_legacyPackageReceived(LegacyVPPackage obj)
    {

      if (!obj.Header.SourceIP.Equals(IP))
      {
        //Not interested in this
        return;
      }
      if (obj is LegacyFirmwarePackageResponse)
      {
        if (UpdateStatus != FirmwareUpdateStatus.Updating)
        {
          return;
        }
        bool WasAcknowledged = false;
        // Acknowledged means NextPacket is one past the block just sent, e.g. 5 after block 4.
        // Only then is the next block sent from here; any other value still becomes PackageToSend
        // and waits for SpinUpdate's resend.
        if ((this.PackageToSend) + 1 == (obj as LegacyFirmwarePackageResponse).NextPacket)
        {

          WasAcknowledged = true;
          LastPackageReceived = DateTime.Now;
        }

        this.PackageToSend = (obj as LegacyFirmwarePackageResponse).NextPacket;

        // With 79 blocks, NextPacket 78 ends the transfer here without sending block 78, and 255
        // sets Done. Both return before progress is set.
        if (this.PackageToSend == (this.TotalPackets - 1)) // packages start on 0 so that the 80th package is actually 79. 
        {
          this.UpdateStatus = FirmwareUpdateStatus.FirmwareTransfered;

          return;
        }
        else if (this.PackageToSend == 255)
        {
          this.UpdateStatus = FirmwareUpdateStatus.Done;
          return;
        }

        // E.g. 20 of 80 blocks gives 25.
        this.UpdateProgress = (((double)this.PackageToSend / this.TotalPackets) * 100);

        if (WasAcknowledged)
        {
          this.SendFirmwareUpdate();
        }

      }
      else if(obj is LegacyBootloaderGetConfiguredDeviceTypeResponse)
      {
        // Each such response overwrites the type and raises the event again, even if the value is
        // unchanged.
        this.BootloaderConfiguredType = (obj as LegacyBootloaderGetConfiguredDeviceTypeResponse).ConfiguredDeviceType;
        this.IsConfigurationFetched = true;
        this.ConfigurationFetchedUpdated?.Invoke();
      }
    }


    #region Public Properties
    /// <summary>
    /// Raised by the UpdateStatus setter only on a real change; UpdateProgressUpdated fires on
    /// every assignment.
    /// </summary>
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
    public byte[] FirmwareVersion { get; set; } = new byte[2];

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

    /// <summary>
    /// Null until a configured-type response has been handled.
    /// </summary>
    public ushort? BootloaderConfiguredType { get; set; }


    #endregion
    /// <summary>
    /// Only pushes the request; the result arrives later through Reader_legacyPackageReceived.
    /// </summary>
    public void FetchBootloaderConfiguredType()
    {
      var request = new LegacyBootloaderGetConfiguredDeviceTypeRequest(IP, Mac);
      VPClient.Writer.PushPackage(request);
    }

    #region Update

    private bool FirstRun = true;

    private FirmwarePack _firmware;
    private uint? _firmCrc;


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

    public override bool IsConfigurationFetched { get; internal set; } = false;

    /// <summary>
    /// The sum of all image bytes, computed on first use and kept.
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
    /// Rounded-up count of 512-byte blocks: 513 bytes give 2.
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
    /// Clears nothing cached, so an image fetched for an earlier update keeps being used.
    /// </summary>
    public void UpdateFirmware()
    {
      this.FirstRun = true;
      this.PackageToSend = 0;
      this.UpdateStatus = FirmwareUpdateStatus.Updating;
    }

    /// <summary>
    /// The first call sends immediately. Later calls resend the current block only after a second
    /// without an acknowledgement.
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
    /// Failures are logged to the console and swallowed; the timer in SpinUpdate is the only retry.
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

        // The 0xFF fill stays wherever the image ends before the block does. The block checksum
        // below also sums these padding bytes.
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
            // The offset is computed as int, so block 200 starts at 102400. A read past the image
            // end is caught and stops the copy.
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
    /// Uses the current PackageToSend without checking UpdateStatus or the block count, and no
    /// exception is caught here.
    /// </summary>
    public void SendFinalPackage()
    {

      // At most one final packet every five seconds, and none without a firmware image.
      if (Firmware == null || DateTime.Now - this.lastFinalPackageSent < TimeSpan.FromSeconds(5))
      {
        return;
      }

      // The time is taken before building, so a failed send still blocks another for five seconds.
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
          // E.g. with 700 bytes and block 1, i = 188 gives index 700, past 699, and the copy ends.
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
    #endregion
    /// <summary>
    /// A reset resends the current block through the throttled SendFinalPackage.
    /// </summary>
    public void Reset()
    {
      this.SendFinalPackage();
    }

    /// <summary>
    /// Unsubscribing stops the reader from calling into this instance after disposal.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      VPClient.Reader.legacyPackageReceived -= Reader_legacyPackageReceived;
    }
  }
}
