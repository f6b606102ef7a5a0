using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using Xunit;
using ZaldaNor;
using ZaldaNor.Models.Devices;

namespace ObdaDex.Tests
{
    /// <summary>
    /// Starts the process-wide library once, pointed at this machine. It is started off xunit's
    /// synchronisation context, which would otherwise wait for the library's endless workers.
    /// </summary>
    public class LibraryFixture
    {
        public LibraryFixture()
        {
            Task.Run(() =>
            {
                VPClient.NetworkDevice = "127.0.0.1";
                VPClient.Start();
            }).Wait();
        }
    }

    [CollectionDefinition("Library")]
    public class LibraryCollection : ICollectionFixture<LibraryFixture> { }

    /// <summary>Base of the tests that run against stand-in devices; removes them and clears the device list afterwards.</summary>
    [Collection("Library")]
    public abstract class DeviceTestBase : IDisposable
    {
        static int nextAddress = 10;
        protected readonly List<StandInDevice> StandIns = new List<StandInDevice>();

        protected DeviceTestBase(LibraryFixture fixture) { }

        protected StandInDevice AddStandIn(Family family)
        {
            var device = new StandInDevice(IPAddress.Parse("127.0.0." + Interlocked.Increment(ref nextAddress)), family);
            device.Start();
            StandIns.Add(device);
            return device;
        }

        /// <summary>Waits until the library has found the stand-in with its configuration fetched, and returns it.</summary>
        protected T Found<T>(StandInDevice standIn, int seconds = 30) where T : VPDevice
        {
            T device = null;
            WaitFor(() => (device = VPClient.Devices.Copy().OfType<T>().FirstOrDefault(d => d.IP.Equals(standIn.IP) && d.IsConfigurationFetched)) != null, seconds);
            return device;
        }

        protected static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "condition not met in time");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            StandIns.ForEach(d => d.Dispose());
            VPClient.Devices.Clear();
        }
    }
}
