/*
 * Repeatedly asks every device in VPClient.Devices whose IsTypeUpdated is false to fetch its type
 * info, once per pass, until stopped.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using ZaldaNor.Models;

namespace ZaldaNor.Controllers
{
    internal class DeviceTypeUpdater
    {
        public float Rate { get; set; } = 1;

        private bool KillWorker = false;
        private DeviceList DevliceList { get; set; }

        private BackgroundWorker bgw = new BackgroundWorker();

        internal DeviceTypeUpdater()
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
                foreach (var d in VPClient.Devices)
                {
                    // A device is asked again on every pass until its IsTypeUpdated becomes true;
                    // there is no retry limit here.
                    if (!d.IsTypeUpdated)
                    {
                        d.FetchTypeInfo();
                    }
                }

                // Rate is in passes per second; at the default 1 the pause is 1000 ms.
                Thread.Sleep((int)((1 / Rate) * 1000));
            }
            Console.WriteLine("Device type updater ended");
        }
    }
}
