using System;
using System.Linq;
using System.Threading;
using System.Timers;
using ZaldaNor.Models.Devices;
using Timer = System.Timers.Timer;

namespace ObdaDex.ViewModels
{
    /// <summary>
    /// Drives a simulated progress bar for a configuration wait; progress grows randomly and is not
    /// tied to real work.
    /// </summary>
    class ProgressBarViewModel : BaseViewModel
    {
        float _progressValue = 0;
        int contentCounter = 0;
        float WaitTimeSeconds = 0;
        Timer timer;
        System.Collections.Generic.List<String> ProgressContent = new System.Collections.Generic.List<String>() { "Setting IP...", "Rebooting devices...", "Refreshing list...", "Searching for devices...", "Waiting for reboot..." };
        int LastDeviceCount = 1;
        Random rng = new Random();

        public ProgressBarViewModel()
        {
            App.ProgressBarActivated += ProgressBar_invoked;
        }

        /// <summary>
        /// Sets up the progressbar
        /// </summary>
        private void ProgressBar_invoked(int waitTimeSeconds)
        {
            ProgressValue = 0.0f;
            contentCounter = 0;

            BusyContent = "Setting up for device configuration...";

            WaitTimeSeconds = waitTimeSeconds;
            // Ticks every 100 ms; each tick adds on average a fixed share so the bar reaches 1
            // after about waitTimeSeconds. A timer left from an earlier run is stopped first.
            timer?.Dispose();
            timer = new Timer(100);
            timer.AutoReset = true;
            timer.Enabled = true;
            // The handler is attached to the new timer.
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
            ZaldaNor.VPClient.Devices.ListUpdated += Device_Found;

            // Device_Found stops the bar only when the count goes from zero to above zero.
            LastDeviceCount = ZaldaNor.VPClient.Devices.Count();

        }

        /// <summary>
        /// Check to see if all devices have been found.
        /// </summary>
        private void Device_Found()
        {

            if (ZaldaNor.VPClient.Devices.Count() > 0 && LastDeviceCount == 0)
            {
                StopProgressBar();
            }
            LastDeviceCount = ZaldaNor.VPClient.Devices.Count();
        }

        /// <summary>
        /// Stops and finalises the progressbar rutine
        /// </summary>
        private void StopProgressBar()
        {
            timer.Dispose();
            ZaldaNor.VPClient.Devices.ListUpdated -= Device_Found;
            // A value of 2 is past 1.2, so the next InProgress read closes popups and reports
            // false.
            ProgressValue = 2;
        }


        /// <summary>
        /// Intervalrutine for the processbar
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            double random = rng.NextDouble();
            // Half the draws add nothing; the rest add 0 to 5 steps, mean 1.25 per tick overall.
            var value = (float)((random - 0.5) <= 0 ? 0 : ((random - 0.5) * 10));
            // E.g. with 10 s wait, a draw of 0.8 gives 3 × 0.01 = 0.03.
            ProgressValue += ((0.1f / WaitTimeSeconds) * value);

            // Roughly each 0.2 of progress shows the next of the five messages, only on ticks that
            // moved the bar.
            if (ProgressValue % 0.2 > 0.1875 && ProgressValue <= 1 && contentCounter < 5 && value != 0)
            {
                BusyContent = ProgressContent[contentCounter];
                contentCounter++;
            }
        }

        public bool InProgress
        {
            get {
                if (ProgressValue > 0.0f && ProgressValue < 1f) return true;
                else
                {
                    // Between 1 and 1.2 the bar stays up showing "Timed out..." before popups
                    // close.
                    if (ProgressValue >= 1.2f)//Overly delayed the finalisation to make sure the insertation animation is done.
                    {
                        // This getter has side effects: it closes all popups, disposes the timer
                        // and stops watching the device list each time it is read at 1.2 or above.
                        App.CloseAllPopups();
                        timer.Dispose();
                        ZaldaNor.VPClient.Devices.ListUpdated -= Device_Found;
                        return false;
                    }
                    else if (ProgressValue >= 1f)
                    {
                        BusyContent = "Timed out...";
                        return true;
                    }
                }
                return false;
            }
        }

        public float ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                NotifyPropertyChanged("ProgressValue");
                // InProgress depends on ProgressValue, so both are raised together.
                NotifyPropertyChanged("InProgress");
            }
        }

        string _busyContent = "Waiting for reboot...";
        public string BusyContent
        {
            get => _busyContent;
            set
            {
                _busyContent = value;
                NotifyPropertyChanged("BusyContent");
            }
        }
    }
}
