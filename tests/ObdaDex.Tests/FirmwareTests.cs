using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DeviceStandIn;
using Xunit;
using ZaldaNor;
using ZaldaNor.Helpers;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Devices.Legacy;
using ZaldaNor.Models.Devices.VPL;
using ZaldaNor.Models.Interfaces;

namespace ObdaDex.Tests
{
    public class FirmwareTests : DeviceTestBase
    {
        public FirmwareTests(LibraryFixture fixture) : base(fixture) { }

        /// <summary>A firmware image of the given size with its "SOFTINF" block carrying version 3.4 build 5.</summary>
        static byte[] Image(int size)
        {
            // Byte i is i*7 truncated to a byte, so the image is not uniform, and any byte the
            // update shifts or drops shows up in the flash comparison.
            var image = Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray();
            // The block is the tag, the version bytes 3, 4 and 5, 36 zero bytes, then a
            // null-terminated note.
            var info = Encoding.ASCII.GetBytes("SOFTINF\0").Concat(new byte[] { 3, 4, 5 }).Concat(new byte[36]).Concat(Encoding.ASCII.GetBytes("Test build\0")).ToArray();
            // The block starts at offset 100, inside the 2500-byte image.
            info.CopyTo(image, 100);
            return image;
        }

        /// <summary>Packs the image into a firmware archive with the library's own writer and loads it.</summary>
        static byte[] LoadFirmwareFor(params ushort[] supportedDevices)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var image = Image(2500);
            File.WriteAllBytes(Path.Combine(folder, "image.bin"), image);
            var package = new FirmwareHandler.CreateFirmwarePackage { BinaryPath = Path.Combine(folder, "image.bin") };
            package.Header.FirmwareVersion = new[] { 3, 4, 5, 0 };
            package.Header.SupportedDevices = supportedDevices.ToList();
            package.Header.FirmwareName = "Test";
            FirmwareHandler.CreateFirmwareFile(new List<FirmwareHandler.CreateFirmwarePackage> { package }, Path.Combine(folder, "Test.sfu"));
            VPClient.LoadFirmwares(new[] { Path.Combine(folder, "Test.sfu") });
            return image;
        }

        [Fact]
        public void FirmwareFilesAreMadeAndLoaded()
        {
            var image = LoadFirmwareFor(1, 8);
            // Loading replaces the held firmware, so a single pack is expected here, and again
            // after the reload below.
            var pack = Assert.Single(FirmwareHandler.Firmwares);
            Assert.Equal(new[] { 3, 4, 5, 0 }, pack.Header.FirmwareVersion);
            Assert.Equal(new ushort[] { 1, 8 }, pack.Header.SupportedDevices);
            Assert.Equal((uint)image.Length, pack.Data.Length);

            var bin = Path.Combine(Directory.CreateTempSubdirectory().FullName, "image.bin");
            File.WriteAllBytes(bin, image);
            var embedded = FirmwareHandler.GetEmbeddedInfo(bin);
            // The embedded block carries three version bytes, and the fourth byte reads back as 0.
            Assert.Equal(new byte[] { 3, 4, 5, 0 }, embedded.Version);
            Assert.Equal("Test build", embedded.FirmwareNote);

            var fixture = Found<VPL1220>(AddStandIn(Family.VPL1220));
            Assert.Equal("3.4.5.0", fixture.AvailableFirmwareVersion);
            LoadFirmwareFor(8);
            // After the reload the archive supports only id 8, so this fixture no longer has
            // firmware on offer.
            Assert.Null(fixture.AvailableFirmwareVersion);

            // a file that is not a firmware archive is reported and loads nothing
            File.WriteAllText(bin, "not an archive");
            // The file is not an archive, so nothing is added and the earlier pack stays loaded.
            VPClient.LoadFirmware(bin);
            Assert.Single(FirmwareHandler.Firmwares);
        }

        [Theory]
        [InlineData(Family.VPL1220)]
        [InlineData(Family.PowerDataJoiner)]
        [InlineData(Family.LegacyBootloader)]
        [InlineData(Family.LegacyBootloaderV4)]
        public void UpdateFirmwareTransfersTheImageAndTheDeviceRebootsIntoIt(Family family)
        {
            var image = LoadFirmwareFor(1, 8);
            var standIn = AddStandIn(family);
            var device = Found<VPDevice>(standIn);

            // as UpdateFirmwareViewModel.PerformUpdate does for each device with firmware on offer
            Assert.NotNull((device as IUpdateFirmware).AvailableFirmwareVersion);
            (device as IUpdateFirmware).UpdateFirmware();

            // The device is looked up by IP in a fresh copy of the list, because the object that
            // finishes the update may not be the one that started it.
            WaitFor(() => VPClient.Devices.Copy().Any(d => d.IP.Equals(standIn.IP) && d is IUpdateFirmware u && u.UpdateStatus == FirmwareUpdateStatus.Done), 60);
            var updated = VPClient.Devices.Copy().Single(d => d.IP.Equals(standIn.IP));
            Assert.False(updated.IsInBootloader);
            Assert.Equal(image, standIn.Flash.ToArray());
            Assert.Equal(((byte)3, (byte)4, (ushort)5), standIn.Firmware);
            WaitFor(() => updated.FirmwareVersion.StartsWith("3.4"));
            // Both bootloader families come back as LegacyDevice after the reboot, while the other
            // families keep their own types.
            Assert.IsType(family == Family.LegacyBootloader || family == Family.LegacyBootloaderV4 ? typeof(LegacyDevice) : family == Family.VPL1220 ? typeof(VPL1220) : typeof(VPManagedPowerDataJoiner), updated);
        }
    }
}
