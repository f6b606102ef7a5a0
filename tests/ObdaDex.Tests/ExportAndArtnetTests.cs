using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeviceStandIn;
using ObdaDex.Controllers;
using Xunit;
using ZaldaNor;
using ZaldaNor.Helpers;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Devices.Legacy;
using ZaldaNor.Models.Devices.VPL;

namespace ObdaDex.Tests
{
    public class ExportAndArtnetTests : DeviceTestBase
    {
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets a fresh temporary data
        /// folder for the snapshot file.
        /// </summary>
        public ExportAndArtnetTests(LibraryFixture fixture) : base(fixture)
        {
            // the program's data folder goes to a folder of the test's own
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        }

        [Fact]
        public void SnapshotIsWrittenReadBackAndCompared()
        {
            var head = AddStandIn(Family.VPL1220);
            var tail = AddStandIn(Family.VPL1220);
            // Reporting the tail's MAC on the head's second port makes the library chain the two,
            // with the tail second in that link.
            head.MacsOnSecondPort.Add(tail.Mac);
            var headDevice = Found<VPL1220>(head);
            var tailDevice = Found<VPL1220>(tail);
            // Chain indices start at 0, so index 1 means the tail sits behind the head.
            WaitFor(() => VPClient.Devices.ChainIndex(tailDevice) == 1);
            // a power data joiner and a legacy device are in no link and lack most values
            var joiner = AddStandIn(Family.PowerDataJoiner);
            var legacy = AddStandIn(Family.Legacy);
            Found<VPManagedPowerDataJoiner>(joiner);
            Found<LegacyDevice>(legacy);

            // as TopMenuViewModel.SetSnapshotCommand does, then the next start-up reads the file
            Assert.True(ExportController.ExportToSnapShotCsv(VPClient.Devices.ToList()));
            SnapshotHandler.SetSnapshotFromDeviceList(VPClient.Devices);
            var set = SnapshotHandler.Snapshot.Snapshot.OrderBy(o => o.IP.GetAddressBytes()[3]).ToList();
            Assert.True(SettingsController.SnapshotExists);
            SnapshotHandler.ReadSnapshotFromCsv(SettingsController.SnapshotPath);
            var read = SnapshotHandler.Snapshot.Snapshot.OrderBy(o => o.IP.GetAddressBytes()[3]).ToList();

            Assert.Equal(4, read.Count);
            // The saved date is written as today's short date string, so the test expects it to
            // match the clock at the time of the run.
            Assert.Equal(DateTime.Now.ToShortDateString(), SnapshotHandler.Snapshot.dateSaved);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal((set[i].Link, set[i].Position, set[i].Name, set[i].IP, set[i].MacAddress, set[i].Serial), (read[i].Link, read[i].Position, read[i].Name, read[i].IP, read[i].MacAddress, read[i].Serial));
                Assert.Equal((set[i].Universe, set[i].DMXAddress, set[i].Mode, set[i].Frequency, set[i].FirmwareVersion, set[i].Calibration, set[i].Flip, set[i].DarkBoot), (read[i].Universe, read[i].DMXAddress, read[i].Mode, read[i].Frequency, read[i].FirmwareVersion, read[i].Calibration, read[i].Flip, read[i].DarkBoot));
            }
            // Link and Position as the device grid shows them
            Assert.Equal((VPClient.Devices.IndexOfList(headDevice) + 1, VPClient.Devices.ChainIndex(headDevice) + 1), (read[0].Link, read[0].Position));
            Assert.Equal((VPClient.Devices.IndexOfList(tailDevice) + 1, 2), (read[1].Link, read[1].Position));
            Assert.Equal(head.IP, read[0].IP);
            Assert.Equal("RGB 16 bit", read[0].Mode);
            // The joiner is in no link, so Link and Position read 0, with universe 0 and an empty
            // mode.
            Assert.Equal((0, 0, (ushort)0, ""), (read[2].Link, read[2].Position, read[2].Universe, read[2].Mode));
            Assert.Equal(legacy.IP, read[3].IP);
            Assert.Equal((0, 0, false), (read[3].Link, read[3].Position, read[3].Flip));

            // A snapshot taken from the current list reports 0, and after one device is removed
            // the comparison reports 1.
            Assert.Equal(0, SnapshotHandler.CompareSnapshotToDeviceList(VPClient.Devices));
            VPClient.Devices.Remove(tailDevice);
            Assert.Equal(1, SnapshotHandler.CompareSnapshotToDeviceList(VPClient.Devices));
        }

        [Fact]
        public void SelectedDevicesAreExportedToCsv()
        {
            var selected = Found<VPL1220>(AddStandIn(Family.VPL1220));
            Found<VPL1220>(AddStandIn(Family.VPL1220));
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "export.csv");

            Assert.True(ExportController.ExportToCsv(new List<VPDevice> { selected }, file));

            var lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            var row = lines[1].Split(',');
            Assert.Equal(selected.IP.ToString(), row[3]);
            Assert.Equal(selected.SerialNumber, row[5]);
            Assert.Equal(selected.DmxUniverse.ToString(), row[6]);
            Assert.Equal("RGB 16 bit", row[8]);
            // The target folder sits below a file rather than a folder, so the export fails and
            // returns false.
            Assert.False(ExportController.ExportToCsv(new List<VPDevice> { selected }, Path.Combine(file, "no-such-folder", "export.csv")));
        }

        [Fact]
        public void ArtnetBroadcastSendsTheColourToEachUniverseUntilDisabled()
        {
            // 6454 is the Art-Net UDP port, so the listener receives whatever the controller
            // broadcasts.
            using var listener = new UdpClient(new IPEndPoint(IPAddress.Any, 6454));
            // the broadcast worker may wait for a pool thread while the library's workers start
            listener.Client.ReceiveTimeout = 15000;
            var controller = new ArtnetBroadcastController { NetworkAdapter = "127.0.0.1" };
            // as TopMenuViewModel sets the colour, the universes and the animation
            controller.Red = 10;
            controller.Green = 20;
            controller.Blue = 30;
            controller.UniversesToBroadcast = 3;
            // The broadcast covers UniversesToBroadcast universes, starting at the offset, so 3
            // and 5 give universes 5, 6 and 7.
            controller.UniverseOffset = 5;
            controller.Animate = false;
            // Enabling runs on a pool thread, away from xunit's synchronisation context.
            Task.Run(() => controller.Enabled = true).Wait();

            // Twelve packets span several rounds of the three universes, so all three universes
            // turn up among them.
            var packets = Enumerable.Range(0, 12).Select(_ => { IPEndPoint from = null; return listener.Receive(ref from); }).ToList();
            // The first 12 bytes are the Art-Net header: the ID, the opcode and the protocol
            // version.
            Assert.All(packets, p => Assert.Equal("Art-Net\0\0P\0\u000e", System.Text.Encoding.ASCII.GetString(p, 0, 12)));
            Assert.Equal(new[] { 5, 6, 7 }, packets.Select(p => (int)BitConverter.ToInt16(p, 14)).Distinct().OrderBy(u => u));
            // Bytes 16 and 17 hold the data length high byte first, 512 here.
            Assert.All(packets, p => Assert.Equal(512, p[16] << 8 | p[17]));
            // From byte 18 come 170 RGB triples, which take 510 bytes, then the 10 and 20 that
            // start a 171st triple fill the 512.
            Assert.All(packets, p => Assert.Equal(Enumerable.Repeat(new byte[] { 10, 20, 30 }, 170).SelectMany(c => c).Append((byte)10).Append((byte)20), p.Skip(18)));

            controller.Animate = true;
            System.Threading.Thread.Sleep(200);
            IPEndPoint sender = null;
            var animated = listener.Receive(ref sender).Skip(18).ToArray();
            // Red at offset f*3 marks a fixture as lit, so this collects the indices of the lit
            // fixtures.
            var lit = Enumerable.Range(0, 170).Where(f => animated[f * 3] == 10).ToList();
            Assert.NotEmpty(lit);
            // With animation on, every lit fixture index falls in the same residue mod 5, so every
            // fifth fixture is lit.
            Assert.All(lit, f => Assert.Equal(lit[0] % 5, f % 5));

            // as the settings do on a change of network interface
            controller.NetworkAdapter = "127.0.0.2";
            System.Threading.Thread.Sleep(200);
            while (listener.Available > 0) listener.Receive(ref sender);
            listener.Receive(ref sender);
            Assert.Equal(IPAddress.Parse("127.0.0.2"), sender.Address);

            controller.Enabled = false;
            System.Threading.Thread.Sleep(300);
            while (listener.Available > 0) listener.Receive(ref sender);
            listener.Client.ReceiveTimeout = 2000;
            // With broadcasting disabled and the queue drained, nothing arrives within 2 s, so the
            // receive times out with a SocketException.
            Assert.Throws<SocketException>(() => listener.Receive(ref sender));
        }
    }
}
