/*
 * Nullable-free long name string with a fetch method, an update event and a setter taking an
 * optional callback.
 */
using System;

namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface ILongNameConfiguration
    { 
        event Action LongNameUpdated;
        string LongName { get; }

        void SetLongName(string name, Action<bool> callback = null);
        void FetchLongName();
    }
}
