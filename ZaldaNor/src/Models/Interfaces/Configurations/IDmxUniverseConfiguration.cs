/*
 * Nullable DMX universe with a fetch method and an update event. The setter's callback parameter
 * has no default, so callers must pass one.
 */
using System;

namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IDmxUniverseConfiguration
    {
        event Action DmxUniverseUpdated;
        ushort? DmxUniverse { get; }


        void FetchDmxUniverse();
        void SetDmxUniverse(ushort universe, Action<bool> callback);
    }
}
