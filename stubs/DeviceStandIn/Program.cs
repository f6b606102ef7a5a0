// Runs stand-in devices (see StandInDevice) until the process is stopped.
// Usage: DeviceStandIn 127.0.0.10:VPL1220 127.0.0.11:PowerDataJoiner 127.0.0.12:Legacy 127.0.0.13:LegacyBootloaderV4
using System;
using System.Net;
using System.Threading;

namespace DeviceStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            foreach (var arg in args)
            {
                var parts = arg.Split(':');
                var device = new StandInDevice(IPAddress.Parse(parts[0]), Enum.Parse<Family>(parts[1]));
                device.Start();
                Console.WriteLine("{0} stand-in at {1}", device.Family, device.IP);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
