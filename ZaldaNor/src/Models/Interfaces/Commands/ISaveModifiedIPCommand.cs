/*
 * Sets a temporary IP address on a device, or clears that modified address.
 */
using System.Net;

namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface ISaveModifiedIPCommand
    {
        void SetIpAddressTemp(IPAddress address);
        void ClearModifiedIP();
    }
}
