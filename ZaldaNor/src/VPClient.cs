using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ZaldaNor.Controllers;
using ZaldaNor.Models;

namespace ZaldaNor
{
    /// <summary>
    /// Client handling the communication with Video Processor devices.
    /// </summary>
    public static class VPClient
    {
        /// <summary>
        /// Passed to Socket.IOControl on both sockets in Start, on Windows only (other systems do
        /// not know this control code), with a zero four-byte input, turning off the
        /// connection-reset error so one ICMP "port unreachable" reply does not make later
        /// receives on the UDP socket throw.
        /// </summary>
        private const int SIO_UDP_CONNRESET = -1744830452;

        /// <summary>
        /// Local address that Start binds both UDP sockets to, so it must parse as an IP address; a
        /// host name makes IPAddress.Parse throw and Start then reports the library as stopped.
        /// </summary>
        private static string _networkDevice = "2.0.0.2";
        private static bool _libraryRunning = false;

        /// <summary>
        /// Network interface to communicate over.
        /// </summary>
        public static string NetworkDevice
        {
            get
            {
                return _networkDevice;
            }
            set
            {
                // The event fires on every assignment, even when the value is unchanged, and
                // already-open sockets stay bound to the old address until Start runs again.
                _networkDevice = value;
                NetworkInterfaceUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Whether or not the VPClient library network service is running.
        /// </summary>
        public static bool LibraryRunning
        {
            get => _libraryRunning;
            set
            {
                _libraryRunning = value;
                LibraryStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Used to communicate with the different controllers/services in the client.
        /// Use this to fetch information about attached devices, or to set new configuration values.
        /// </summary>
        public static DeviceList Devices { get; set; }

        /// <summary>
        /// The network UDP port used by the VPClient library.
        /// </summary>
        public static int UDPPort { get; set; } = 21319;

        /// <summary>
        /// Event subscribers can use object to be notified that the network interface has been updated.
        /// </summary>
        public static event Action NetworkInterfaceUpdated;

        /// <summary>
        /// Event subscribers can use object to be notified that the library has changed between running and stopping.
        /// </summary>
        public static event Action LibraryStateChanged;

        /// <summary>
        /// Worker used by the core client library.
        /// </summary>
        internal static Writer Writer { get; set; }

        /// <summary>
        /// Worker used by the client core library.
        /// </summary>
        internal static Reader Reader { get; set; }

        private static UdpClient udpClient { get; set; }
        private static UdpClient legacyUdpClient { get; set; }

        private static DeviceListUpdater DeviceListUpdater { get; set; }

        /// <summary>
        /// Used for loading new firmware files and uploading them to a VP device.
        /// </summary>
        public static DeviceFirmwareUpdater DeviceFirmwareUpdater { get; set; }

        private static DeviceTypeUpdater DeviceTypeUpdater { get; set; }
        private static DeviceSensorUpdater DeviceSensorUpdater { get; set; }
        private static DeviceConfigurationFetcher DeviceConfigurationFetcher { get; set; }
        private static OverridePixelDataUpdater OverridePixelDataUpdater { get; set; }

        /// <summary>
        /// Services are built once for the process; Start and Stop reuse these instances and never
        /// recreate them.
        /// </summary>
        static VPClient()
        {
            Reader = new Reader();

            // UdpPort is copied here from UDPPort, so a later change to UDPPort reaches the
            // sockets opened in Start but not this Writer.
            Writer = new Writer()
            {
                UdpPort = UDPPort
            };

            Devices = new DeviceList();

            DeviceListUpdater = new DeviceListUpdater(Devices);
            DeviceTypeUpdater = new DeviceTypeUpdater();
            DeviceSensorUpdater = new DeviceSensorUpdater();
            DeviceConfigurationFetcher = new DeviceConfigurationFetcher();
            OverridePixelDataUpdater = new OverridePixelDataUpdater();
            DeviceFirmwareUpdater = new DeviceFirmwareUpdater();
        }

        /// <summary>
        /// Call this to start the network UDP service if it is not already running.
        /// </summary>
        public static void Start()
        {
            if (LibraryRunning)
                return;
            try
            {
                udpClient = new UdpClient(
                new IPEndPoint(IPAddress.Parse(NetworkDevice), UDPPort))
                { DontFragment = false };

                // Grows the default receive buffer a hundredfold so bursts of replies from many
                // devices are not dropped before Reader drains them.
                udpClient.Client.ReceiveBufferSize = udpClient.Client.ReceiveBufferSize * 100;
                if (OperatingSystem.IsWindows())
                    udpClient.Client.IOControl((IOControlCode)SIO_UDP_CONNRESET, new byte[4], null);

                // Second socket on a fixed port, handed to Writer and Reader next to the main
                // socket; it binds to the same NetworkDevice address.
                legacyUdpClient = new UdpClient(
                    new IPEndPoint(IPAddress.Parse(NetworkDevice), Reader.legacyPort))
                { DontFragment = false };
                legacyUdpClient.Client.ReceiveBufferSize = legacyUdpClient.Client.ReceiveBufferSize * 100;
                if (OperatingSystem.IsWindows())
                    legacyUdpClient.Client.IOControl((IOControlCode)SIO_UDP_CONNRESET, new byte[4], null);

                // Runs only after both sockets exist, because Writer and Reader are given them at
                // start.
                StartServices();

                LibraryRunning = true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad address or a port already in use, clears
                // LibraryRunning and closes the sockets, so no port stays bound for the next Start.
                udpClient?.Close();
                legacyUdpClient?.Close();
                LibraryRunning = false;
            }

        }


        /// <summary>
        /// Call this to stop the network UDP service if it is running. Await it with
        /// waitForTermination before Start is called again, so that no worker still ending is
        /// taken for a running one.
        /// </summary>
        public static async Task Stop(bool waitForTermination = false)
        {
            //Stop writer
            if (Writer != null)
            {
                await Writer.Stop(waitForTermination);
            }

            //Stop all controllers
            await DeviceListUpdater.Stop(waitForTermination);
            // The updaters stop after Writer and before Reader, so replies still arriving while
            // the updaters shut down are read.
            await DeviceTypeUpdater.Stop(waitForTermination);
            await DeviceSensorUpdater.Stop(waitForTermination);
            await DeviceConfigurationFetcher.Stop(waitForTermination);
            await OverridePixelDataUpdater.Stop(waitForTermination);
            await DeviceFirmwareUpdater.Stop(waitForTermination);
            //End of Stop all controllers

            //Stop reader
            if (Reader != null)
            {
                await Reader.Stop(waitForTermination);
            }

            LibraryRunning = false;
        }

        /// <summary>
        /// Use this to start all services if they are closed.
        /// </summary>
        public static void StartServices()
        {
            // Writer starts before the updaters that queue requests through it, and Reader starts
            // after them, so that every consumer exists before replies arrive.
            Writer.Start(udpClient, legacyUdpClient);

            DeviceTypeUpdater.Start();
            DeviceSensorUpdater.Start();
            DeviceConfigurationFetcher.Start();
            OverridePixelDataUpdater.Start();

            DeviceListUpdater.Start();

            Reader.Start(udpClient, legacyUdpClient);

            DeviceFirmwareUpdater.Start();
        }

        /// <summary>
        /// Tries to load the firmware image(s) at the destination inside the destination .zip file or .vpf file
        /// </summary>
        /// <param name="destination"> Where the firmware file is located</param>
        /// <returns>Whether the file was loaded</returns>
        public static bool LoadFirmware(string destination)
        {
            try
            {
                // Any exception is caught and written to the console; false tells the caller.
                Helpers.FirmwareHandler.LoadFirmware(destination);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not not loadfirmware file - {0}", destination);
                return false;
            }
        }

        /// <summary>
        /// Tries to load the firmware image(s) inside each of the given .zip files or .vpf files
        /// </summary>
        /// <param name="destinations"> Where the firmware files are located</param>
        /// <returns>Whether every file was loaded</returns>
        public static bool LoadFirmwares(string[] destinations)
        {
            try
            {
                // One failing path aborts the whole call, and false tells the caller so.
                Helpers.FirmwareHandler.LoadFirmwares(destinations);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not not loadfirmware file - {0}", ex.Message);
                return false;
            }
        }
    }
}
