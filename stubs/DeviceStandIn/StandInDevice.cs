// Stand-in for the LED video processor hardware: one simulated device on a loopback address that
// answers the library's VP protocol (port 21319) or legacy protocol (port 62997) from its own state,
// in the byte layouts that ZaldaNor's request writers and response parsers use. Not a device model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public enum Family { VPL1220, PowerDataJoiner, Legacy, LegacyBootloader, LegacyBootloaderV4 }

    public class Sensor
    {
        public byte Type;
        public string Name;
        public float Value, Min, Max, MinNormal, MaxNormal;
    }

    public class StandInDevice : IDisposable
    {
        public const int VPPort = 21319, LegacyPort = 62997;
        // Configuration codes as the library numbers them (VP_CONFIGURATION_TYPES).
        public const ushort IpAddress = 0, MacAddress = 1, Serial = 2, Universe = 3, Mode = 4, ShortName = 6, LongName = 7,
            Frequency = 8, Flip = 12, VLed = 13, BlackoutBootloader = 15, DmxAddress = 16, ColorCalibration = 17, DeviceType = 18, MergeMethod = 19;
        // Command codes (VP_COMMAND_TYPES).
        public const ushort Reboot = 0, OverridePixelData = 1, ClearFlash = 2, StoreFlashCrcSize = 3, ForceBoot = 4, GetMacs = 5, GetErrors = 6,
            Mute = 7, GetBootloaderVersion = 8, GetColorCalibrationData = 9, SetColorCalibrationData = 10, RelayData = 11,
            GetInternalStatus = 12, SaveModifiedIp = 13, SetFactoryDefault = 14, SetRelayState = 16;

        public Family Family { get; }
        public IPAddress IP { get; private set; }
        public byte[] Mac { get; }
        public bool InBootloader { get; set; }
        public bool HasFirmware { get; set; } = true;
        public (byte Major, byte Minor, ushort Build) Firmware { get; set; } = (2, 1, 7);
        public (byte Major, byte Minor) BootloaderVersion { get; set; } = (4, 12);
        public byte ProtocolVersion { get; set; } = 1;
        public string Name { get; set; }
        /// <summary>Configuration values by code, as the bytes the device returns for a get.</summary>
        public Dictionary<ushort, byte[]> Config { get; private set; }
        public List<(string Name, ushort Footprint)> Modes { get; } = new List<(string, ushort)> { ("RGB 16 bit", 192), ("RGB 8 bit", 96), ("One pixel", 3) };
        public List<string> Frequencies { get; } = new List<string> { "600 Hz", "1200 Hz" };
        public List<string> ColorCalibrations { get; } = new List<string> { "Off", "Native", "Rec709" };
        public List<string> MergeMethods { get; } = new List<string> { "HTP", "LTP" };
        public List<string> DeviceTypes { get; } = new List<string> { "Fixture", "Strip" };
        public List<byte[]> MacsOnSecondPort { get; } = new List<byte[]>();
        public List<Sensor> Sensors { get; } = new List<Sensor>();
        public List<(byte Id, byte Severity, string Name)> Errors { get; } = new List<(byte, byte, string)>();
        public List<(ushort Id, float Value)> InternalStatus { get; } = new List<(ushort, float)> { (1, 42.5f) };
        public Dictionary<byte, byte[]> ColorCalibrationData { get; } = new Dictionary<byte, byte[]> { { 0, new byte[] { 24, 5, 17, 9, 0 } } };
        public byte WarningCount { get; set; }
        public ushort? MuteToken { get; private set; }
        public IPAddress SavedIp { get; private set; }
        public bool MainsRelayOn { get; private set; }
        /// <summary>Every command received, in order, with its data.</summary>
        public List<(ushort Command, byte[] Data)> Commands { get; } = new List<(ushort, byte[])>();
        public List<byte[]> LegacyPixelData { get; } = new List<byte[]>();
        /// <summary>The firmware image written by bootloader uploads or legacy firmware packets.</summary>
        public MemoryStream Flash { get; private set; } = new MemoryStream();
        public int RebootCount { get; private set; }

        readonly object stateLock = new object();
        UdpClient unicast, broadcast;
        Thread unicastThread, broadcastThread;
        volatile bool running;

        public StandInDevice(IPAddress ip, Family family, byte[] mac = null, string serial = null)
        {
            Family = family;
            IP = ip;
            Mac = mac ?? new byte[] { 0x02, 0x5A, 0, 0, ip.GetAddressBytes()[2], ip.GetAddressBytes()[3] };
            InBootloader = family == Family.LegacyBootloader || family == Family.LegacyBootloaderV4;
            // a legacy bootloader reports its own version while it runs; from major 4 up it is a V4 bootloader
            if (family == Family.LegacyBootloader) BootloaderVersion = (2, 1);
            Name = family.ToString();
            SetDefaults(serial ?? "SN" + ip.GetAddressBytes()[3]);
            Sensors.Add(new Sensor { Type = 0, Name = "Board temperature", Value = 35.5f, Min = -20, Max = 100, MinNormal = 0, MaxNormal = 70 });
            if (IsLegacy)
                Sensors.Add(new Sensor { Type = 0, Name = "LED temperature", Value = 30.0f, Min = -20, Max = 100, MinNormal = 0, MaxNormal = 70 });
            else
            {
                // Colour calibration of 4 boards of 16 LEDs: XYZ of the red, green and blue primaries at each LED.
                // The red primary of LED n takes in n/500 of green and blue, so each LED has its own calibration.
                for (byte b = 1; b <= 4; b++)
                {
                    var board = new List<byte>();
                    for (int n = (b - 1) * 16; n < b * 16; n++)
                        foreach (var (x, y, z) in new[] { (41f + n * 54f / 500, 21f + n * 79f / 500, 2f + n * 107f / 500), (36f, 72f, 12f), (18f, 7f, 95f) })
                            board.AddRange(BitConverter.GetBytes(x).Concat(BitConverter.GetBytes(y)).Concat(BitConverter.GetBytes(z)).Append((byte)25));
                    ColorCalibrationData[b] = board.ToArray();
                }
                Sensors.Add(new Sensor { Type = 1, Name = "Supply voltage", Value = 48.1f, Min = 0, Max = 60, MinNormal = 44, MaxNormal = 52 });
            }
        }

        void SetDefaults(string serial)
        {
            Config = new Dictionary<ushort, byte[]>
            {
                [IpAddress] = IP.GetAddressBytes(), [MacAddress] = (byte[])Mac.Clone(), [Serial] = Encoding.ASCII.GetBytes(serial),
                [Universe] = BitConverter.GetBytes((ushort)1), [Mode] = new byte[] { 0 }, [ShortName] = Encoding.ASCII.GetBytes(Name),
                [LongName] = Encoding.ASCII.GetBytes(Name + " stand-in"), [Frequency] = new byte[] { 0 }, [Flip] = new byte[] { 0 },
                [VLed] = new byte[] { 12 }, [BlackoutBootloader] = new byte[] { 0 }, [DmxAddress] = BitConverter.GetBytes((ushort)0),
                [ColorCalibration] = new byte[] { 1 }, [DeviceType] = new byte[] { 0 }, [MergeMethod] = new byte[] { 0 },
            };
        }

        public byte[] Get(ushort config) { lock (stateLock) return Config[config]; }
        public void Set(ushort config, byte[] value) { lock (stateLock) Config[config] = value; }
        /// <summary>The data of each command of this code received so far.</summary>
        public List<byte[]> Received(ushort command) { lock (stateLock) return Commands.Where(c => c.Command == command).Select(c => c.Data).ToList(); }
        public ushort GetUshort(ushort config) => BitConverter.ToUInt16(Get(config), 0);
        public string GetString(ushort config) => Encoding.ASCII.GetString(Get(config));

        bool IsLegacy => Family == Family.Legacy || Family == Family.LegacyBootloader || Family == Family.LegacyBootloaderV4;
        int Port => IsLegacy ? LegacyPort : VPPort;

        public void Start()
        {
            running = true;
            unicast = Bind(IP);
            broadcast = Bind(IPAddress.Broadcast);
            unicastThread = Listen(unicast);
            broadcastThread = Listen(broadcast);
        }

        UdpClient Bind(IPAddress address)
        {
            var client = new UdpClient { EnableBroadcast = true };
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(new IPEndPoint(address, Port));
            return client;
        }

        Thread Listen(UdpClient client)
        {
            var thread = new Thread(() =>
            {
                while (running)
                {
                    try
                    {
                        IPEndPoint from = null;
                        byte[] data = client.Receive(ref from);
                        lock (stateLock)
                        {
                            if (IsLegacy) HandleLegacy(data, from);
                            else HandleVP(data, from);
                        }
                    }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                    catch (Exception ex) { Console.WriteLine("Stand-in {0}: {1}", IP, ex.Message); }
                }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        public void Dispose()
        {
            running = false;
            unicast?.Close();
            broadcast?.Close();
        }

        void Send(byte[] data, IPEndPoint to) => unicast.Send(data, data.Length, to);

        /// <summary>Reboots the device: a saved IP address takes effect, mute is lifted, firmware starts if there is one.</summary>
        void DoReboot()
        {
            RebootCount++;
            MuteToken = null;
            InBootloader = !HasFirmware;
            if (SavedIp != null && !SavedIp.Equals(IP))
            {
                IP = SavedIp;
                Config[IpAddress] = IP.GetAddressBytes();
                unicast.Close();
                unicast = Bind(IP);
                unicastThread = Listen(unicast);
            }
        }

        /// <summary>
        /// Keeps the first length bytes of the flash as the firmware when their byte sum is the CRC,
        /// and takes the firmware version from the image's "SOFTINF" block, as the device does.
        /// </summary>
        void StoreImage(uint length, uint crc)
        {
            Flash.SetLength(Math.Min(length, Flash.Length));
            var image = Flash.ToArray();
            HasFirmware = image.Length > 0 && (uint)image.Sum(b => b) == crc;
            var marker = Encoding.ASCII.GetBytes("SOFTINF");
            for (int i = 0; HasFirmware && i + 10 < image.Length; i++)
                if (image.Skip(i).Take(marker.Length).SequenceEqual(marker))
                {
                    Firmware = (image[i + 8], image[i + 9], image[i + 10]);
                    break;
                }
        }

        #region VP protocol

        byte StatusFlag => InBootloader ? (HasFirmware ? (byte)1 : (byte)0) : (byte)4;

        byte[] Reply(byte[] request, ushort type, IEnumerable<byte> payload)
        {
            var bytes = new List<byte> { 8, ProtocolVersion };
            bytes.AddRange(BitConverter.GetBytes(type));
            bytes.AddRange(request.Skip(4).Take(2));
            bytes.Add(WarningCount);
            bytes.Add(StatusFlag);
            bytes.AddRange(payload);
            return bytes.ToArray();
        }

        static byte[] Text(string s, int length)
        {
            var bytes = new byte[length];
            Encoding.UTF8.GetBytes(s ?? "").Take(length).ToArray().CopyTo(bytes, 0);
            return bytes;
        }

        ushort TypeId => Family == Family.PowerDataJoiner ? (ushort)8 : (ushort)1;

        void HandleVP(byte[] data, IPEndPoint from)
        {
            if (data.Length < 8) return;
            ushort type = BitConverter.ToUInt16(data, 2);
            byte[] body = data.Skip(data[0]).ToArray();
            if (type % 2 == 0) return;
            switch (type)
            {
                case 1: // search
                    if (MuteToken.HasValue && body.Length >= 3 && BitConverter.ToUInt16(body, 1) == MuteToken.Value) return;
                    Send(Reply(data, 2, BitConverter.GetBytes(TypeId)), from);
                    break;
                case 3: // device info
                    var info = new List<byte>(BitConverter.GetBytes(TypeId));
                    info.AddRange(Text(Name, 32));
                    info.AddRange(new[] { Firmware.Major, Firmware.Minor });
                    info.AddRange(BitConverter.GetBytes(Firmware.Build));
                    info.AddRange(new[] { BootloaderVersion.Major, BootloaderVersion.Minor, (byte)0, (byte)0 });
                    info.AddRange(Text(GetString(Serial), 20));
                    info.Add((byte)Sensors.Count);
                    Send(Reply(data, 4, info), from);
                    break;
                case 5: // sensor info
                    if (body.Length < 1 || body[0] >= Sensors.Count) return;
                    var s = Sensors[body[0]];
                    var sensorInfo = new List<byte> { body[0], s.Type };
                    sensorInfo.AddRange(Text(s.Name, 32));
                    foreach (var f in new[] { s.Min, s.Max, s.MinNormal, s.MaxNormal }) sensorInfo.AddRange(BitConverter.GetBytes(f));
                    Send(Reply(data, 6, sensorInfo), from);
                    break;
                case 7: // sensor values
                    var values = new List<byte>();
                    foreach (var id in body.Where(i => i < Sensors.Count))
                    {
                        values.Add(id);
                        foreach (var f in new[] { Sensors[id].Value, Sensors[id].Min, Sensors[id].Max }) values.AddRange(BitConverter.GetBytes(f));
                    }
                    Send(Reply(data, 8, values), from);
                    break;
                case 9: // set configuration
                    ushort setType = BitConverter.ToUInt16(body, 0), length = BitConverter.ToUInt16(body, 2);
                    bool known = Config.ContainsKey(setType);
                    if (known) Config[setType] = body.Skip(4).Take(length).ToArray();
                    Send(Reply(data, 10, new[] { known ? (byte)0 : (byte)2 }), from);
                    break;
                case 11: // get configuration, one reply per type asked for
                    for (int i = 0; i + 1 < body.Length; i += 2)
                    {
                        ushort getType = BitConverter.ToUInt16(body, i);
                        if (!Config.ContainsKey(getType)) continue;
                        var value = new List<byte>(BitConverter.GetBytes(getType));
                        value.AddRange(BitConverter.GetBytes((ushort)Config[getType].Length));
                        value.AddRange(Config[getType]);
                        Send(Reply(data, 12, value), from);
                    }
                    break;
                case 13: // get configuration info: the available choices
                    ushort infoType = BitConverter.ToUInt16(body, 0);
                    var list = new List<byte>(BitConverter.GetBytes(infoType));
                    if (infoType == Mode)
                        for (int i = 0; i < Modes.Count; i++) { list.Add((byte)i); list.AddRange(BitConverter.GetBytes(Modes[i].Footprint)); list.AddRange(Text(Modes[i].Name, 32)); }
                    else
                    {
                        var names = infoType == Frequency ? Frequencies : infoType == ColorCalibration ? ColorCalibrations
                            : infoType == MergeMethod ? MergeMethods : infoType == DeviceType ? DeviceTypes : null;
                        if (names == null) return;
                        for (int i = 0; i < names.Count; i++) { list.Add((byte)i); list.AddRange(Text(names[i], 32)); }
                    }
                    Send(Reply(data, 14, list), from);
                    break;
                case 15:
                    HandleCommand(data, body, from);
                    break;
                case 17: // bootloader upload: start address, length, data
                    uint start = BitConverter.ToUInt32(body, 0);
                    ushort count = BitConverter.ToUInt16(body, 4);
                    Flash.Position = start;
                    Flash.Write(body, 6, Math.Min(count, body.Length - 6));
                    Send(Reply(data, 18, body.Take(6)), from);
                    break;
            }
        }

        void HandleCommand(byte[] data, byte[] body, IPEndPoint from)
        {
            ushort command = BitConverter.ToUInt16(body, 0);
            byte[] args = body.Skip(4).Take(BitConverter.ToUInt16(body, 2)).ToArray();
            Commands.Add((command, args));
            var result = new List<byte>();
            byte status = 0;
            switch (command)
            {
                case OverridePixelData: result.AddRange(args.Take(4)); break;
                case ForceBoot: InBootloader = true; MuteToken = null; break;
                case ClearFlash: Flash = new MemoryStream(); HasFirmware = false; break;
                case StoreFlashCrcSize: StoreImage(BitConverter.ToUInt32(args, 0), BitConverter.ToUInt32(args, 4)); break;
                case GetMacs:
                    result.Add(0);
                    MacsOnSecondPort.ForEach(m => result.AddRange(m));
                    break;
                case GetErrors:
                    foreach (var e in Errors) { result.Add(e.Id); result.Add(e.Severity); result.AddRange(Text(e.Name, 32)); }
                    break;
                case Mute:
                    MuteToken = args[2] > 0 ? BitConverter.ToUInt16(args, 0) : (ushort?)null;
                    result.AddRange(args.Take(3));
                    break;
                case GetBootloaderVersion: result.AddRange(new[] { BootloaderVersion.Major, BootloaderVersion.Minor }); break;
                case GetColorCalibrationData:
                    result.Add(args[0]);
                    if (ColorCalibrationData.TryGetValue(args[0], out var stored)) result.AddRange(stored);
                    break;
                case SetColorCalibrationData:
                    ColorCalibrationData[args[0]] = args.Skip(1).ToArray();
                    result.AddRange(new byte[] { args[0], 1 });
                    break;
                case GetInternalStatus:
                    foreach (var e in InternalStatus) { result.AddRange(BitConverter.GetBytes(e.Id)); result.AddRange(BitConverter.GetBytes(e.Value)); }
                    break;
                case SaveModifiedIp: SavedIp = new IPAddress(args); result.Add(1); break;
                case SetFactoryDefault: SetDefaults("SN" + IP.GetAddressBytes()[3]); break;
                case SetRelayState:
                    if (Family != Family.PowerDataJoiner) status = 2;
                    else { MainsRelayOn = args[0] == 1; result.Add(1); }
                    break;
                case Reboot: case RelayData: break;
                default: status = 2; break;
            }
            var reply = new List<byte>(BitConverter.GetBytes(command)) { status };
            reply.AddRange(BitConverter.GetBytes((ushort)result.Count));
            reply.AddRange(result);
            Send(Reply(data, 16, reply), from);
            if (command == Reboot) DoReboot();
        }

        #endregion

        #region Legacy protocol

        const int LegacyHeaderLength = 33;

        byte[] LegacyReply(byte opcode, IEnumerable<byte> payload, IPAddress to)
        {
            var bytes = new List<byte>(IP.GetAddressBytes());
            bytes.AddRange(to.GetAddressBytes());
            bytes.AddRange(Mac);
            bytes.AddRange(new byte[6]);
            var body = payload.ToArray();
            bytes.Add(1);
            bytes.AddRange(BitConverter.GetBytes((ushort)body.Length));
            bytes.Add(LegacyHeaderLength);
            bytes.Add(opcode);
            bytes.Add((byte)(InBootloader ? 5 : 1));
            bytes.Add(0);
            bytes.AddRange(new byte[6]);
            bytes.AddRange(body);
            return bytes.ToArray();
        }

        void HandleLegacy(byte[] data, IPEndPoint from)
        {
            if (data.Length < LegacyHeaderLength || new IPAddress(data.Take(4).ToArray()).Equals(IP)) return;
            var destination = new IPAddress(data.Skip(4).Take(4).ToArray());
            if (!destination.Equals(IP) && !destination.Equals(IPAddress.Broadcast)) return;
            byte opcode = data[24];
            byte[] body = data.Skip(LegacyHeaderLength).ToArray();
            switch (opcode)
            {
                case 0xAA: // search
                    var reply = new List<byte> { 3, 1 };
                    reply.AddRange(Mac);
                    reply.AddRange(IP.GetAddressBytes());
                    reply.Add((byte)(InBootloader ? 5 : 1));
                    reply.AddRange(BitConverter.GetBytes(Sensors[0].Value));
                    reply.AddRange(BitConverter.GetBytes(Sensors[1].Value));
                    reply.AddRange(new byte[6]);
                    reply.AddRange(BitConverter.GetBytes((ushort)Get(VLed)[0]));
                    reply.Add(0);
                    reply.AddRange(Get(DmxAddress));
                    reply.AddRange(Get(Universe));
                    reply.Add(Get(Mode)[0]);
                    reply.AddRange(new byte[2]);
                    reply.Add(Get(Frequency)[0]);
                    reply.AddRange(Text(GetString(ShortName), 18));
                    // the major version in the high nibble, the minor in the low one
                    var (major, minor) = InBootloader ? BootloaderVersion : (Firmware.Major, Firmware.Minor);
                    reply.Add((byte)((major << 4) | (minor & 0x0F)));
                    reply.Add(0);
                    reply.Add(0);
                    Send(LegacyReply(3, reply, from.Address), from);
                    break;
                case 16: // command: 0xF0 asks a V4 bootloader for its configured device type, 0x10 is a plain command
                    if (body[0] == 0xF0)
                    {
                        if (Family == Family.LegacyBootloaderV4 && InBootloader)
                            Send(LegacyReply(16, new byte[] { 0xF0, 1 }.Concat(BitConverter.GetBytes(TypeId)), from.Address), from);
                        break;
                    }
                    ushort command = BitConverter.ToUInt16(body, 19);
                    Commands.Add((command, body));
                    if (command == 11) // ResetFixture
                        DoReboot();
                    break;
                case 0: // pixel data
                    LegacyPixelData.Add(body.Skip(3).ToArray());
                    break;
                case 0xF0: // firmware packet: CRC, total length, packet count, packet number, data, data CRC
                    byte total = body[10], current = body[11];
                    var chunk = body.Skip(12).Take(body.Length - 13).ToArray();
                    if (current == 0) Flash = new MemoryStream();
                    Flash.Position = current * 512L;
                    Flash.Write(chunk, 0, chunk.Length);
                    Send(LegacyReply(0xF1, new byte[] { 0xF1, 1, (byte)(current + 1) }.Concat(new byte[13]), from.Address), from);
                    if (current + 1 >= total)
                    {
                        StoreImage(BitConverter.ToUInt32(body, 6), BitConverter.ToUInt32(body, 2));
                        DoReboot();
                    }
                    break;
            }
        }

        #endregion
    }
}
