/*
 * Calls SerachForDevices on the given DeviceList from a background loop, at most Rate times per
 * second, until stopped.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using ZaldaNor.Models;

namespace ZaldaNor.Controllers
{
    internal class DeviceListUpdater
    {
        public float Rate { get; set; } = 1;

        private bool KillWorker = false;
        private DeviceList DevliceList { get; set; }

        private BackgroundWorker bgw = new BackgroundWorker();

        internal DeviceListUpdater(DeviceList list)
        {
            DevliceList = list;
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
            // MinValue makes the first comparison succeed, so the first search runs as soon as the
            // worker starts.
            DateTime lastUpdate = DateTime.MinValue;
            while (!KillWorker)
            {
                // The loop ticks every 50 ms and searches once the interval has passed; with Rate
                // 1 the interval is 1000 ms, so searches start roughly 1000 to 1050 ms apart plus
                // the search time.
                if ((DateTime.Now - lastUpdate).TotalMilliseconds > (1 / Rate) * 1000)
                {
                    DevliceList.SerachForDevices();
                    lastUpdate = DateTime.Now;
                }
                Thread.Sleep(50);
            }
            Console.WriteLine("Device updater ended");
        }
    }
}
