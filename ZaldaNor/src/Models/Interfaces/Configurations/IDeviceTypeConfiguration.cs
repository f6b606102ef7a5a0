/*
 * Exposes the current device type and the list of available device types. Each is loaded by its
 * own void fetch method and announced by its own event. SetDeviceType applies one configuration
 * and can report success through an optional callback.
 */
using System;
using System.Collections.Generic;
using ZaldaNor.Packages.Response.GetConfigurationInfoResponses;

namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IDeviceTypeConfiguration
    {
        event Action CurrentDeviceTypeUpdated;
        event Action AvailableDeviceTypesUpdated;

        DeviceTypeConfiguration CurrentDeviceType { get; }
        void FetchAvailableDeviceTypes();
        void FetchCurrentDeviceType();

        List<DeviceTypeConfiguration> AvailableDeviceTypeConfigurations { get; }

        void SetDeviceType(DeviceTypeConfiguration configuration, Action<bool> callback = null);
    }
}
