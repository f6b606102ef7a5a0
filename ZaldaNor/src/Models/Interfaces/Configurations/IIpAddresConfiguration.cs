/*
 * Reads the configured IP address through a fetch method and an update event. SetIpAddress always
 * needs a callback, because that parameter has no default.
 */
using System;
using System.Net;

namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IIpAddresConfiguration
    {
        event Action ConfiguredIpUpdated;
        IPAddress CurrentConfiguredIp { get; }

        void SetIpAddress(IPAddress address, Action<bool> callback);

        void FetchConfiguredIpAddress();
    }
}
