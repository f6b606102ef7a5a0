/*
 * Nullable flip flag with a fetch method, an update event and a setter taking an optional
 * callback.
 */
using System;

namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IFlipConfiguration
    {
        event Action FlipUpdated;
        bool? Flip { get; }

        void FetchFlip();
        void SetFlip(bool flip, Action<bool> callback = null);
    }
}
