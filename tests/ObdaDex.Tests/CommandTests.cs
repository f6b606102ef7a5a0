using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using Xunit;
using ZaldaNor;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Devices.Legacy;
using ZaldaNor.Models.Devices.VPL;
using ZaldaNor.Models.Interfaces.Commands;

namespace ObdaDex.Tests
{
    public class CommandTests : DeviceTestBase
    {
        public CommandTests(LibraryFixture fixture) : base(fixture) { }

        [Fact]
        public void ResetRebootsTheSelectedDeviceAndResetAllEveryDevice()
        {
            var selected = AddStandIn(Family.VPL1220);
            var other = AddStandIn(Family.PowerDataJoiner);
            var device = Found<VPL1220>(selected);
            Found<VPManagedPowerDataJoiner>(other);

            (device as IResetDeviceCommand).Reset();
            WaitFor(() => selected.RebootCount == 1);
            Assert.Equal(0, other.RebootCount);

            VPClient.Devices.ResetAll();
            WaitFor(() => selected.RebootCount == 2 && other.RebootCount == 1);
        }

        [Fact]
        public void JumpToBootloaderBringsTheDeviceBackAsItsBootloaderClass()
        {
            var standIn = AddStandIn(Family.VPL1220);
            var device = Found<VPL1220>(standIn);

            device.JumpToBootLoader();

            WaitFor(() => VPClient.Devices.Copy().Any(d => d.IP.Equals(standIn.IP) && d.IsInBootloader));
            Assert.Equal("VPLBootloader", VPClient.Devices.Copy().Single(d => d.IP.Equals(standIn.IP)).GetType().Name);
        }

        [Fact]
        public void FactoryDefaultReturnsDevicesToTheirDefaults()
        {
            var first = AddStandIn(Family.VPL1220);
            var second = AddStandIn(Family.VPL1220);
            var device = Found<VPL1220>(first);
            Found<VPL1220>(second);
            device.SetDmxUniverse(44);
            WaitFor(() => first.GetUshort(StandInDevice.Universe) == 44);

            (device as ISetFactoryDefaultCommand).SetFactoryDefault();
            WaitFor(() => first.GetUshort(StandInDevice.Universe) == 1);

            second.Set(StandInDevice.Universe, BitConverter.GetBytes((ushort)45));
            VPClient.Devices.SetFactoryDefaultAll();
            WaitFor(() => second.GetUshort(StandInDevice.Universe) == 1 && first.Received(StandInDevice.SetFactoryDefault).Count == 2);
        }

        [Fact]
        public void OverrideSendsTheColourWhileEnabledAndStopsWhenDisabled()
        {
            var standIn = AddStandIn(Family.VPL1220);
            var legacyStandIn = AddStandIn(Family.Legacy);
            var device = Found<VPL1220>(standIn);
            var legacy = Found<LegacyDevice>(legacyStandIn);

            // as TopMenuViewModel scales the 8-bit colour (255, 0, 128) and enables override
            device.OverridePixelData = ((ushort)(255 * 65535 / 255), 0, (ushort)(128 * 65535 / 255));
            device.IsOverridePixelDataEnabled = true;
            WaitFor(() => standIn.Received(StandInDevice.OverridePixelData).Count(d => d[0] == 1) >= 3);
            var data = standIn.Received(StandInDevice.OverridePixelData).Last();
            Assert.Equal(4 + 64 * 3 * 2, data.Length);
            Assert.Equal(new ushort[] { 65535, 0, 32896 }, Enumerable.Range(0, 3).Select(i => BitConverter.ToUInt16(data, 4 + i * 2)));

            device.IsOverridePixelDataEnabled = false;
            Thread.Sleep(500);
            int sent = standIn.Received(StandInDevice.OverridePixelData).Count;
            Thread.Sleep(1500);
            Assert.Equal(sent, standIn.Received(StandInDevice.OverridePixelData).Count);
            Assert.Equal(0, standIn.Received(StandInDevice.OverridePixelData).Last()[0]);

            // the CIE 1931 variant. Calibration is stored in reverse LED order, so LED 0 takes the
            // last LED of board 4: the chromaticity of its red primary drives only red, and that
            // of its white, the three primaries summed, drives every channel fully.
            var primaries = Enumerable.Range(0, 3).Select(p => standIn.ColorCalibrationData[4].Skip((15 * 3 + p) * 13).ToArray())
                .Select(b => (X: BitConverter.ToSingle(b, 0), Y: BitConverter.ToSingle(b, 4), Z: BitConverter.ToSingle(b, 8))).ToList();
            (ushort R, ushort G, ushort B) Led0For(float X, float Y, float Z)
            {
                Task.Run(() =>
                {
                    device.OverrideCiePixelData = (X / (X + Y + Z), Y / (X + Y + Z), 100);
                    device.IsCieOverridePixelDataEnabled = true;
                }).Wait();
                // the second packet from now is sent after the new colour, whatever was on its way
                int asked = standIn.Received(StandInDevice.OverridePixelData).Count;
                WaitFor(() => standIn.Received(StandInDevice.OverridePixelData).Count > asked + 1);
                var cie = standIn.Received(StandInDevice.OverridePixelData).Last();
                Assert.Equal(1, cie[0]);
                return (BitConverter.ToUInt16(cie, 4), BitConverter.ToUInt16(cie, 6), BitConverter.ToUInt16(cie, 8));
            }
            var red = Led0For(primaries[0].X, primaries[0].Y, primaries[0].Z);
            Assert.Contains(red.R, new ushort[] { 65534, 65535 });
            Assert.Equal((0, 0), (red.G, red.B));
            var white = Led0For(primaries.Sum(c => c.X), primaries.Sum(c => c.Y), primaries.Sum(c => c.Z));
            Assert.All(new[] { white.R, white.G, white.B }, v => Assert.InRange(v, 65500, 65535));
            device.IsCieOverridePixelDataEnabled = false;

            // the legacy packet has no enabled flag: nothing is sent while override is off
            legacy.OverridePixelData = (65535, 0, 32896);
            Thread.Sleep(500);
            Assert.Empty(legacyStandIn.LegacyPixelData);
            legacy.IsOverridePixelDataEnabled = true;
            WaitFor(() => legacyStandIn.LegacyPixelData.Count > 0);
            Assert.Equal(new byte[] { 255, 0, 128 }, legacyStandIn.LegacyPixelData.Last().Take(3));
            legacy.IsOverridePixelDataEnabled = false;
        }

        [Fact]
        public void MainsRelayIsSwitchedOnAndOff()
        {
            var standIn = AddStandIn(Family.PowerDataJoiner);
            var joiner = Found<VPManagedPowerDataJoiner>(standIn);

            joiner.SetMainsPowerRelay(true);
            WaitFor(() => standIn.MainsRelayOn);
            joiner.SetMainsPowerRelay(false);
            WaitFor(() => !standIn.MainsRelayOn);
        }

        [Fact]
        public void LinksFollowTheMacsOnEachSecondaryPort()
        {
            var head = AddStandIn(Family.VPL1220);
            var tail = AddStandIn(Family.VPL1220);
            var alone = AddStandIn(Family.VPL1220);
            head.MacsOnSecondPort.Add(tail.Mac);
            var headDevice = Found<VPL1220>(head);
            var tailDevice = Found<VPL1220>(tail);
            var aloneDevice = Found<VPL1220>(alone);

            WaitFor(() => VPClient.Devices.Links.Count == 2 && VPClient.Devices.Links.Sum(l => l.Devices.Count()) == 3);
            int linked = VPClient.Devices.IndexOfList(headDevice).Value;
            Assert.Equal(linked, VPClient.Devices.IndexOfList(tailDevice));
            Assert.NotEqual(linked, VPClient.Devices.IndexOfList(aloneDevice));
            Assert.Equal(0, VPClient.Devices.ChainIndex(headDevice));
            Assert.Equal(1, VPClient.Devices.ChainIndex(tailDevice));

            // Rescan asks every device to refresh its secondary-port MACs
            headDevice.ClearCache();
            WaitFor(() => head.Received(StandInDevice.GetMacs).Any(d => d[0] == 1));
        }

        [Fact]
        public void SensorsAreNamedAndTheirValuesRefreshed()
        {
            var standIn = AddStandIn(Family.VPL1220);
            var device = Found<VPL1220>(standIn);
            WaitFor(() => device.AreSensorInfoFetched);
            Assert.Equal(new[] { "Board temperature", "Supply voltage" }, device.Sensors.Select(s => s.Name));

            standIn.Sensors[0].Value = 61.25f;
            WaitFor(() => device.Sensors[0].CurrentValue == 61.25f);
            Assert.Equal((0f, 70f), device.Sensors[0].NormalRange);
        }

        [Fact]
        public async Task DiagnosticsAreReadAndWritten()
        {
            var standIn = AddStandIn(Family.VPL1220);
            var device = Found<VPL1220>(standIn);
            Assert.Equal(((byte)4, (byte)12), device.BootloaderVersion);

            standIn.Errors.Add((3, 1, "LED driver fault"));
            standIn.WarningCount = 1;
            WaitFor(() => device.Errors.Count == 1);
            Assert.Equal("LED driver fault", device.Errors[0].Name);

            var status = await Task.Run(() => device.GetInternalStatusDatas());
            Assert.Equal("PSUError", Assert.Single(status).Name);
            Assert.Equal(42.5f, status[0].Data);

            device.RelayData(PhysicalAddress.Parse("02-00-00-00-00-09"), IPAddress.Parse("127.0.0.99"), new byte[] { 7, 8 });
            WaitFor(() => standIn.Received(StandInDevice.RelayData).Count == 1);
            Assert.Equal(new byte[] { 2, 0, 0, 0, 0, 9, 127, 0, 0, 99, 2, 0, 7, 8 }, standIn.Received(StandInDevice.RelayData)[0]);

            var calibration = await Task.Run(() => device.FetchColorCalibrationData());
            Assert.Equal(4, calibration.ColorData.Count);
            Assert.Equal(48, calibration.ColorData[0].Count);
            calibration.MetaData.Year = 26;
            calibration.ColorData[3][47].X = 99.5f;
            Assert.True(await Task.Run(() => device.SetColorCalibrationData(calibration)));
            var reread = await Task.Run(() => device.FetchColorCalibrationData());
            Assert.Equal(26, reread.MetaData.Year);
            Assert.Equal(99.5f, reread.ColorData[3][47].X);
        }

        [Fact]
        public void DevicesAreMutedAfterDiscoveryAndCleanedWhenGone()
        {
            var standIn = AddStandIn(Family.VPL1220);
            Found<VPL1220>(standIn);
            WaitFor(() => standIn.MuteToken.HasValue);

            try
            {
                VPClient.Devices.AutoCleanExpireTime = 2000;
                Task.Run(() => VPClient.Devices.AutoClean = true).Wait();
                Thread.Sleep(3000);
                Assert.Contains(VPClient.Devices.Copy(), d => d.IP.Equals(standIn.IP));

                standIn.Dispose();
                WaitFor(() => !VPClient.Devices.Copy().Any(d => d.IP.Equals(standIn.IP)));
            }
            finally
            {
                VPClient.Devices.AutoClean = false;
                VPClient.Devices.AutoCleanExpireTime = 3000;
            }
        }
    }
}
