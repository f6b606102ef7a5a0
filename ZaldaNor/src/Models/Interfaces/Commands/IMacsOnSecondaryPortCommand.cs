/*
 * Exposes the MAC addresses on a device's secondary port through a void fetch and an update event.
 * It also offers two separate cache-clearing commands.
 */
using System;
using System.Collections.Generic;
using ZaldaNor.Packages.Response.CommandResponses;

namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface IMacsOnSecondaryPortCommand
    {
        event Action MacsOnSecoundaryPortUpdated;
        List<MAC_Address> MacsOnSecoundaryPort { get; }

        void FetchKnownMacs();
        void ClearCache();
        void ClearSTPCache();
    }
}
