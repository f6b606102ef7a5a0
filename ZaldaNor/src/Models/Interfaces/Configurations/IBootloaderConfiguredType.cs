/*
 * Internal contract for a nullable ushort bootloader configured type, with a fetch method to read
 * it.
 */
namespace ZaldaNor.Models.Interfaces.Configurations
{
    internal interface IBootloaderConfiguredType
    {
        ushort? BootloaderConfiguredType { get; set; }

        void FetchBootloaderConfiguredType();
    }
}
