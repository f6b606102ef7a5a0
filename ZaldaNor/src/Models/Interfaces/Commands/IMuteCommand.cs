/*
 * Mutes or unmutes a device, sending a ushort token with the request.
 */
namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface IMuteCommand
    {
        void Mute(bool mute, ushort muteToken);
    }
}
