/*
 * Reads the MAC address through a fetch method and an update event. SetMacAddress always needs a
 * callback, because that parameter has no default.
 */
using System;
using System.Net.NetworkInformation;

namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IMacAddressConfiguration
    {
        event Action MacAddressUpdated;
        PhysicalAddress CurrentMacAddress { get; }
        void SetMacAddress(PhysicalAddress address, Action<bool> callback);
        void FetchMacAddress();
    }
}
