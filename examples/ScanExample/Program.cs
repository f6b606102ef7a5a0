using System;
using System.Threading;
using ZaldaNor;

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

            Thread.Sleep(TimeSpan.FromSeconds(args.Length > 1 ? int.Parse(args[1]) : 5));
            foreach (var device in VPClient.Devices)
            {
                Console.WriteLine("{0} {1} {2}", device.GetType().Name, device.IP, device.SerialNumber);
            }
            return 0;
        }
    }
}
