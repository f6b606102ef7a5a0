/*
 * Exposes the configured serial number with a fetch, an update event and a bool-reporting setter.
 */
using System;



namespace ZaldaNor.Models.Interfaces.Configurations
{



    public interface ISerialConfiguration
    {
        event Action SerialNumberUpdated;


        string ConfiguredSerialNumber { get; }



        void SetSerial(string serialStr, Action<bool> callback);
        void FetchSerial();
    }
}
