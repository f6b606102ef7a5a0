/*
 * Exposes a nullable byte VLed value, its fetch, update event and bool-reporting setter.
 */
using System;



namespace ZaldaNor.Models.Interfaces.Configurations
{



    public interface IVLedConfiguration
    {
        event Action VLedUpdated;


        byte? VLed { get; }



        void FetchVLed();
        void SetVLed(byte vled, Action<bool> callback);
    }
}
