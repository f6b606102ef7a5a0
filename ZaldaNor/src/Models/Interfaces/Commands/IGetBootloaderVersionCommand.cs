/*
 * Exposes the bootloader version as a nullable pair of major and minor bytes, with a fetch method
 * and an update event.
 */
using System;

namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface IGetBootloaderVersionCommand
    {
        event Action BootloaderVersionUpdated;
        (byte Major, byte Minor)? BootloaderVersion { get; }

        void FetchBootloaderVersion();
    }
}
