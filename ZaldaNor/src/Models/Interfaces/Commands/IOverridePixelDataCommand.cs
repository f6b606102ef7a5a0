/*
 * Declares an RGB pixel override with an enable flag, 16-bit R, G and B values, and a Default,
 * Calibrated or Raw mode. It also has a send method and an update event.
 */
using System;

namespace ZaldaNor.Models.Interfaces.Commands
{
    public enum OverridePixelDataMode
    {
        Default,
        Calibrated,
        Raw
    }

    public interface IOverridePixelDataCommand
    {
        bool IsOverridePixelDataEnabled { get; set; }

        (ushort R, ushort G, ushort B) OverridePixelData { get; set; }

        OverridePixelDataMode OverridePixelDataMode { get; set; }

        void SendOverridePixelData();

        event Action OverridePixelDataUpdated;
    }
}
