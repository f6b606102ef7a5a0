using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using DeviceStandIn;
using ObdaDex.Controllers;
using Xunit;
using ZaldaNor;
using ZaldaNor.Models.Devices.VPL;
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Models.Interfaces.Configurations;

namespace ObdaDex.Tests
{
    public class ConfigurationTests : DeviceTestBase
    {
        public ConfigurationTests(LibraryFixture fixture) : base(fixture) { }

        [Fact]
        public void SettingValuesStoresThemOnTheDeviceAndTheyReadBack()
        {
            var standIn = AddStandIn(Family.VPL1220);
            var device = Found<VPL1220>(standIn);
            var results = new ConcurrentBag<bool>();
            Action<bool> callback = results.Add;

            // as the device grid and top menu set them (the grid's DMX address 10 is stored 0-based)
            device.SetDmxUniverse(7, callback);
            device.SetDmxAddress(10 - 1, callback);
            device.SetMode(device.AvailableModeConfigurations[2], callback);
            device.SetFrequency(device.AvailableFrequencyConfigurations[1], callback);
            device.SetColorCalibrationMode(device.AvailableColorCalibrationConfigurations[2], callback);
            device.SetMergeMethod(device.AvailableMergeMethodConfigurations[1], callback);
            device.SetFlip(true, callback);
            device.SetBlackoutBootloader(true, callback);
            device.SetLongName("Stage left", callback);
            device.SetShortName("SL1", callback);
            device.SetSerial("SER-42", callback);
            device.SetMacAddress(PhysicalAddress.Parse("02-AA-BB-CC-DD-EE"), callback);
            device.SetVLed(20, callback);
            device.SetDeviceType(device.AvailableDeviceTypeConfigurations[1], callback);
            WaitFor(() => results.Count == 14);
            Assert.All(results, Assert.True);

            Assert.Equal(7, standIn.GetUshort(StandInDevice.Universe));
            Assert.Equal(9, standIn.GetUshort(StandInDevice.DmxAddress));
            Assert.Equal(new byte[] { 2 }, standIn.Get(StandInDevice.Mode));
            Assert.Equal(new byte[] { 1 }, standIn.Get(StandInDevice.Frequency));
            Assert.Equal(new byte[] { 2 }, standIn.Get(StandInDevice.ColorCalibration));
            Assert.Equal(new byte[] { 1 }, standIn.Get(StandInDevice.MergeMethod));
            Assert.Equal(new byte[] { 1 }, standIn.Get(StandInDevice.Flip));
            Assert.Equal(new byte[] { 1 }, standIn.Get(StandInDevice.BlackoutBootloader));
            Assert.Equal("Stage left", standIn.GetString(StandInDevice.LongName).TrimEnd());
            Assert.Equal("SL1", standIn.GetString(StandInDevice.ShortName).TrimEnd());
            Assert.Equal("SER-42", standIn.GetString(StandInDevice.Serial).TrimEnd());
            Assert.Equal(new byte[] { 2, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE }, standIn.Get(StandInDevice.MacAddress));
            Assert.Equal(new byte[] { 20 }, standIn.Get(StandInDevice.VLed));
            Assert.Equal(new byte[] { 1 }, standIn.Get(StandInDevice.DeviceType));

            // a rescan reads everything back from the device
            VPClient.Devices.Clear();
            var reread = Found<VPL1220>(standIn);
            Assert.NotSame(device, reread);
            Assert.Equal((ushort)7, reread.DmxUniverse);
            Assert.Equal((ushort)9, reread.DmxAddress);
            Assert.Equal(2, reread.CurrentMode.Index);
            Assert.Equal(1, reread.CurrentFrequency.Index);
            Assert.Equal(2, reread.CurrentColorCalibrationMode.Index);
            Assert.Equal(1, reread.CurrentMergeMethod.Index);
            Assert.True(reread.Flip);
            Assert.True(reread.BlackoutBootloader);
            Assert.Equal("Stage left", reread.LongName.TrimEnd());
            Assert.Equal("SL1", reread.ShortName.TrimEnd());
            Assert.Equal("SER-42", reread.ConfiguredSerialNumber.TrimEnd());
            Assert.Equal(PhysicalAddress.Parse("02-AA-BB-CC-DD-EE"), reread.CurrentMacAddress);
            Assert.Equal((byte)20, reread.VLed);
            Assert.Equal(1, reread.CurrentDeviceType.Index);
        }

        [Fact]
        public void SettingAValueOnADeviceThatDoesNotAnswerReportsFailure()
        {
            var standIn = AddStandIn(Family.VPL1220);
            var device = Found<VPL1220>(standIn);
            standIn.Dispose();
            bool? acknowledged = null;

            device.SetDmxUniverse(5, ok => acknowledged = ok);

            WaitFor(() => acknowledged.HasValue, 15);
            Assert.False(acknowledged);
        }

        [Fact]
        public void SettingALinkSetsEveryDeviceInIt()
        {
            var first = AddStandIn(Family.VPL1220);
            var second = AddStandIn(Family.VPL1220);
            first.MacsOnSecondPort.Add(second.Mac);
            Found<VPL1220>(first);
            Found<VPL1220>(second);
            WaitFor(() => VPClient.Devices.Links.Count == 1 && VPClient.Devices.Links[0].Devices.Count() == 2);

            // as LinkViewModel sets mode, frequency, colour calibration, flip and blackout bootloader
            foreach (var device in VPClient.Devices.Links[0].Devices)
            {
                (device as IModeConfiguration).SetMode((device as IModeConfiguration).AvailableModeConfigurations.First(o => o.Name == "One pixel"));
                (device as IFrequencyConfiguration).SetFrequency((device as IFrequencyConfiguration).AvailableFrequencyConfigurations.First(o => o.Name == "1200 Hz"));
                (device as IColorCalibrationModeConfiguration).SetColorCalibrationMode((device as IColorCalibrationModeConfiguration).AvailableColorCalibrationConfigurations.First(o => o.Name == "Off"));
                (device as IFlipConfiguration).SetFlip(true, null);
                (device as IBlackoutBootloaderConfiguration).SetBlackoutBootloader(true, null);
            }

            foreach (var standIn in new[] { first, second })
            {
                WaitFor(() => standIn.Get(StandInDevice.BlackoutBootloader)[0] == 1);
                Assert.Equal(new byte[] { 2 }, standIn.Get(StandInDevice.Mode));
                Assert.Equal(new byte[] { 1 }, standIn.Get(StandInDevice.Frequency));
                Assert.Equal(new byte[] { 0 }, standIn.Get(StandInDevice.ColorCalibration));
                Assert.Equal(new byte[] { 1 }, standIn.Get(StandInDevice.Flip));
            }
        }

        [Fact]
        public void AutoAddressingFollowsEachRule()
        {
            var standIns = new[] { AddStandIn(Family.VPL1220), AddStandIn(Family.VPL1220), AddStandIn(Family.VPL1220) };
            var devices = standIns.Select(s => Found<VPL1220>(s)).ToList();
            (ushort Universe, ushort Address)[] Stored() => standIns.Select(s => (s.GetUshort(StandInDevice.Universe), s.GetUshort(StandInDevice.DmxAddress))).ToArray();

            AutoAddressController.AddressUniversePerFixture(devices, 3, 5);
            WaitFor(() => Stored().SequenceEqual(new (ushort, ushort)[] { (3, 5), (4, 5), (5, 5) }));

            // footprints 192 (mode 0), 192, then 3: from address 200 the second passes channel 512 and moves on
            devices[2].SetMode(devices[2].AvailableModeConfigurations[2]);
            AutoAddressController.CompressUniverse(devices, 1, 200);
            WaitFor(() => Stored().SequenceEqual(new (ushort, ushort)[] { (1, 200), (2, 0), (2, 192) }));

            AutoAddressController.SetAllToSame(devices, 9, 1);
            WaitFor(() => Stored().All(o => o == (9, 0)));
            Assert.All(devices, d => Assert.Equal((ushort)0, d.DmxAddress));
        }

        [Fact]
        public void ChangingTheIpAddressMovesTheDeviceAfterItsReboot()
        {
            var standIn = AddStandIn(Family.VPL1220);
            var device = Found<VPL1220>(standIn);
            var oldIp = standIn.IP;
            var newIp = IPAddress.Parse("127.0.0.200");

            // as the device grid and TopMenuViewModel.SetIPCommand do it
            device.ModifiedIP = newIp;
            (device as ISaveModifiedIPCommand).SetIpAddressTemp(device.ModifiedIP);
            WaitFor(() => device.ModifiedIP == null);
            VPClient.Devices.ResetAll();
            WaitFor(() => standIn.IP.Equals(newIp));
            VPClient.Devices.Clear();

            var moved = Found<VPL1220>(standIn);
            Assert.Equal(newIp, moved.IP);
            Assert.Equal(newIp, moved.CurrentConfiguredIp);
            Assert.DoesNotContain(VPClient.Devices.Copy(), d => d.IP.Equals(oldIp));
        }
    }
}
