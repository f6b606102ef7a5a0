/*
 * Nullable DMX address with a fetch method and an update event. The setter's callback parameter
 * has no default, so callers must pass one.
 */
using System;

namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IDmxAddressConfiguration
    {
        event Action DmxAddressUpdated;
        ushort? DmxAddress { get; }


        void FetchDmxAddress();
        void SetDmxAddress(ushort address, Action<bool> callback);
    }
}
