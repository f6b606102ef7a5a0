/*
 * Runs the device library from start to a printed scan. The network address must be set before
 * Start, and devices are read only after a fixed wait. Each configuration is printed only when the
 * device implements the matching interface. Exit code 1 means the library did not start.
 */
using System;
using System.Threading;
using ZaldaNor;
using ZaldaNor.Models.Interfaces.Configurations;

namespace ScanExample
{
    /// <summary>
    /// Points the library at the local address given as the first argument, starts it, waits a few
    /// seconds and prints each device found with its configuration.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            VPClient.NetworkDevice = args.Length > 0 ? args[0] : "127.0.0.1";
            VPClient.Start();
            Console.WriteLine("Library running: {0}", VPClient.LibraryRunning);
            if (!VPClient.LibraryRunning)
                return 1;

            // The optional second argument is the wait in whole seconds, 15 by default; a value
            // that is not a number throws FormatException.
            Thread.Sleep(TimeSpan.FromSeconds(args.Length > 1 ? int.Parse(args[1]) : 15));
            foreach (var device in VPClient.Devices)
            {
                Console.WriteLine("{0} at {1}: {2}, firmware {3}, serial {4}, configuration fetched: {5}",
                    device.GetType().Name, device.IP, device.Name, device.FirmwareVersion, device.SerialNumber, device.IsConfigurationFetched);
                if (device is IModeConfiguration mode)
                    Console.WriteLine("  mode {0}", mode.CurrentMode);
                // The universe and address are printed only together, when the device implements
                // both interfaces.
                if (device is IDmxUniverseConfiguration universe && device is IDmxAddressConfiguration address)
                    Console.WriteLine("  universe {0}, address {1}", universe.DmxUniverse, address.DmxAddress);
                if (device is ILongNameConfiguration name)
                    Console.WriteLine("  long name {0}", name.LongName);
            }
            return 0;
        }
    }
}
