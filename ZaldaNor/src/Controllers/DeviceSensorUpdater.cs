/*
 * Polls device sensors from a background loop, handling at most MaxConcurrentRequests devices per
 * pass and moving through the list in batches. Devices whose sensor info is not yet fetched get
 * FetchSensorInfo, and the rest get FetchSensorUpdate only when AutoUpdateSensor is set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZaldaNor.Models.Devices;

namespace ZaldaNor.Controllers
{
    internal class DeviceSensorUpdater
    {
        public int MaxConcurrentRequests = 100;
        public float Rate { get; set; } = 5;

        private BackgroundWorker bgw = new BackgroundWorker();

        private int lastIndex = 0;
        private bool KillWorker = false;

        internal DeviceSensorUpdater()
        {
            bgw.DoWork += Bgw_DoWork;
        }

        public void Start()
        {
            KillWorker = false;
            if (!bgw.IsBusy)
                bgw.RunWorkerAsync();
        }

        public async Task Stop(bool waitForTermination = false)
        {
            KillWorker = true;
            if (waitForTermination)
                await Task.Run(() =>
                {
                    while (bgw.IsBusy)
                        Thread.Sleep(50);
                });
        }

        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!KillWorker)
            {
                foreach (var d in VPClient.Devices.Skip(lastIndex).Take(MaxConcurrentRequests))
                {
                    if (d.AreSensorInfoFetched)
                    {
                        if (d.AutoUpdateSensor)
                        {
                            d.FetchSensorUpdate();
                        }
                    }
                    else
                    {
                        d.FetchSensorInfo();
                    }
                }

                // Example with 250 devices and batch size 100: passes cover 0-99, 100-199 and
                // 200-249, then lastIndex reaches 300, which is at least 250, so it wraps to 0. At
                // the default Rate 5 each pass is followed by 200 ms.
                lastIndex += MaxConcurrentRequests;
                if (lastIndex >= VPClient.Devices.Count())
                {
                    lastIndex = 0;
                }
                Thread.Sleep((int)((1 / Rate) * 1000));
            }
            Console.WriteLine("Device sensor updater ended");
        }
    }
}
