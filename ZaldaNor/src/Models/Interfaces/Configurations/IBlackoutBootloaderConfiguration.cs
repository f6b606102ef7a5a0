/*
 * Reads and writes the bootloader blackout flag. The flag is a nullable bool with a fetch method
 * and an update event, and setting it takes an optional success callback.
 */
using System;

namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IBlackoutBootloaderConfiguration
    {
        event Action BlackoutBootloaderUpdated;
        bool? BlackoutBootloader { get;}

        void FetchBlackoutBootloader();
        void SetBlackoutBootloader(bool blackout, Action<bool> callback = null);
    }
}
