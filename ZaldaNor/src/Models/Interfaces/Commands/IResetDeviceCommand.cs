/*
 * Declares a single parameterless Reset command for a device.
 */
namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface IResetDeviceCommand
    {
        void Reset();
    }
}
