/*
 * Resends override pixel data from a background loop to every device that has an override enabled,
 * Rate times per second. CIE 1931 overrides are sent first, and 8-bit overrides go to the
 * remaining devices.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Interfaces.Commands;

namespace ZaldaNor.Controllers
{
    internal class OverridePixelDataUpdater
    {
        public int Rate { get; set; } = 2;

        private bool KillWorker = false;

        private BackgroundWorker bgw = new BackgroundWorker();

        public OverridePixelDataUpdater()
        {
            bgw.DoWork += Bgw_DoWork;
        }

        internal void Start()
        {
            KillWorker = false;
            if (!bgw.IsBusy)
                bgw.RunWorkerAsync();
        }

        internal async Task Stop(bool waitForTermination = false)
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
                var overrideCie = VPClient.Devices.Where(o => o is IOverridePixelDataCie1931Command).Where(o => (o as IOverridePixelDataCie1931Command).IsCieOverridePixelDataEnabled);
                overrideCie.ToList().ForEach(o => (o as IOverridePixelDataCie1931Command).SendOverrideCiePixelData());

                // Except removes devices already sent CIE data, so a device with both overrides
                // enabled receives only the CIE data in a pass.
                var override8Bit = VPClient.Devices.Where(o => o is IOverridePixelDataCommand).Where(o => (o as IOverridePixelDataCommand).IsOverridePixelDataEnabled).Except(overrideCie);
                override8Bit.ToList().ForEach(o => (o as IOverridePixelDataCommand).SendOverridePixelData());
                
                // The 1f keeps the division in floating point; with the default Rate 2 the pause
                // is 500 ms.
                Thread.Sleep((int)((1f / Rate) * 1000));
            }
        }
    }
}
