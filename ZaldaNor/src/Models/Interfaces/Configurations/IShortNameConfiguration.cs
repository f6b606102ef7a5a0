/*
 * Exposes the short name with a fetch, an update event and a bool-reporting setter.
 */
using System;


namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IShortNameConfiguration
    {
        event Action ShortNameUpdated;


        string ShortName { get; }


        void SetShortName(string name, Action<bool> callback);
        void FetchShortName();
    }
}
