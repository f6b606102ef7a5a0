using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeviceStandIn;
using Xunit;
using ZaldaNor;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Devices.Legacy;
using ZaldaNor.Models.Devices.VPL;
using ZaldaNor.Models.Interfaces.Configurations;

namespace ObdaDex.Tests
{
    public class ScanTests : DeviceTestBase
    {
        public ScanTests(LibraryFixture fixture) : base(fixture) { }

        [Fact]
        public void ScanFindsEveryDeviceWithItsTypeAndConfiguration()
        {
            var fixtureStandIn = AddStandIn(Family.VPL1220);
            var joinerStandIn = AddStandIn(Family.PowerDataJoiner);
            var legacyStandIn = AddStandIn(Family.Legacy);
            var bootloaderV4StandIn = AddStandIn(Family.LegacyBootloaderV4);

            var fixture = Found<VPL1220>(fixtureStandIn);
            var joiner = Found<VPManagedPowerDataJoiner>(joinerStandIn);
            var legacy = Found<LegacyDevice>(legacyStandIn);
            var bootloaderV4 = Found<LegacyBootloaderV4Device>(bootloaderV4StandIn);
            // An UpdateProgress of 1 means the library has finished fetching for the whole list,
            // so the values checked below are final.
            WaitFor(() => VPClient.Devices.UpdateProgress == 1);
            WaitFor(() => fixture.Sensors.Count == 2 && fixture.AreSensorInfoFetched);

            Assert.Equal("VPL1220", fixture.Name);
            // The VP firmware string takes the form major.minor:build, while the legacy devices
            // below show only major.minor.
            Assert.Equal("2.1:7", fixture.FirmwareVersion);
            Assert.Equal(fixtureStandIn.GetString(StandInDevice.Serial), fixture.SerialNumber);
            Assert.Equal("Board temperature", fixture.Sensors[0].Name);
            Assert.Equal(fixtureStandIn.GetUshort(StandInDevice.Universe), fixture.DmxUniverse);
            Assert.Equal(fixtureStandIn.GetUshort(StandInDevice.DmxAddress), fixture.DmxAddress);
            Assert.Equal(fixtureStandIn.Get(StandInDevice.Mode)[0], fixture.CurrentMode.Index);
            Assert.Equal(fixtureStandIn.Modes.Count, fixture.AvailableModeConfigurations.Count);
            Assert.Equal(fixtureStandIn.Modes[0].Footprint, fixture.AvailableModeConfigurations[0].Footprint);
            Assert.Equal(fixtureStandIn.GetString(StandInDevice.LongName), fixture.LongName);
            Assert.Equal(new PhysicalAddress(fixtureStandIn.Mac), fixture.CurrentMacAddress);
            Assert.Equal(fixtureStandIn.IP, fixture.CurrentConfiguredIp);
            Assert.Equal(joinerStandIn.GetString(StandInDevice.ShortName), joiner.ShortName);
            Assert.Equal(joinerStandIn.GetString(StandInDevice.Serial), joiner.ConfiguredSerialNumber);
            Assert.Equal("2.1", ((VPDevice)legacy).FirmwareVersion);
            Assert.Equal((ushort)1, bootloaderV4.BootloaderConfiguredType);
            Assert.Equal("4.12", ((VPDevice)bootloaderV4).FirmwareVersion);

            // a device dropped from the list no longer takes the replies that find its successor
            VPClient.Devices.Remove(legacy);
            var seen = legacy.LastSeen;
            Found<LegacyDevice>(legacyStandIn);
            Assert.Equal(seen, legacy.LastSeen);
        }

        [Fact]
        public void ReloadOnAnotherInterfaceAndBackFindsVPAndLegacyDevices()
        {
            var vp = AddStandIn(Family.VPL1220);
            var legacy = AddStandIn(Family.Legacy);
            foreach (var address in new[] { "127.0.0.2", "127.0.0.1" })
            {
                // as App.ReloadZaldaNor does when the settings change the network interface
                Task.Run(async () =>
                {
                    // The stop is awaited before the interface changes and the list is cleared, so
                    // the new start finds the devices again.
                    await VPClient.Stop(true);
                    VPClient.NetworkDevice = address;
                    VPClient.Devices.Clear();
                    VPClient.Start();
                }).Wait();

                Assert.True(VPClient.LibraryRunning);
                Found<VPL1220>(vp);
                Found<LegacyDevice>(legacy);
            }
        }

        [Fact]
        public async Task StopReportsTheLibraryStoppedAndAFailedStartCanBeTriedAgain()
        {
            // awaited rather than waited for, so that no Start runs on the test's own thread
            var vp = AddStandIn(Family.VPL1220);
            Found<VPL1220>(vp);
            try
            {
                await Task.Run(() => VPClient.Stop(true));
                Assert.False(VPClient.LibraryRunning);

                // the legacy port is taken, so Start fails after opening the main socket
                using (new UdpClient(new IPEndPoint(IPAddress.Loopback, 62997)))
                {
                    // Start runs on a pool thread, and the taken legacy port makes it fail, so
                    // LibraryRunning stays false.
                    await Task.Run(VPClient.Start);
                    Assert.False(VPClient.LibraryRunning);
                }
            }
            finally
            {
                // The list is cleared and the library restarted even when an assertion fails, so
                // the later tests in the collection get a running library.
                VPClient.Devices.Clear();
                await Task.Run(VPClient.Start);
            }
            Assert.True(VPClient.LibraryRunning);
            Found<VPL1220>(vp);
        }
    }
}
