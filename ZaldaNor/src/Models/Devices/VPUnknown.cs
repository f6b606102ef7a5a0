/*
 * Minimal device model built from a search response. It keeps only the sender address and device
 * type id and offers no configuration fetching or commands.
 */
using System;
using System.Net.NetworkInformation;
using ZaldaNor.Packages;
using ZaldaNor.Packages.Request;
using ZaldaNor.Packages.Response;

namespace ZaldaNor.Models.Devices
{
    internal class VPUnknown : VPDevice
    {
        #region Ctor -----------------------------------

        internal VPUnknown(VPSearchResponse resp) : base(resp.From, resp.DeviceTypeId)
        {
        }

        #endregion

        #region VPDevice Implemintation

        /// <summary>
        /// Nothing in this class assigns it, so it stays false unless code with internal access
        /// sets it.
        /// </summary>
        public override bool IsConfigurationFetched { get; internal set; }

        #endregion

        #region VPDevice Events Implemintation

        public override event Action ConfigurationFetchedUpdated;

        #endregion

        #region IDisposable Implemintation

        /// <summary>
        /// The constructor subscribes to no events, so only the base class's reader subscription
        /// is released.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
