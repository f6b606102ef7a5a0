/*
 * Exposes the current frequency and the list of available frequencies. Each is loaded by its own
 * void fetch method and announced by its own event. SetFrequency applies one configuration and can
 * report success through an optional callback.
 */
using System;
using System.Collections.Generic;
using ZaldaNor.Packages.Response.GetConfigurationInfoResponses;

namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IFrequencyConfiguration
    {
        event Action CurrentFrequencyUpdated;
        event Action AvailableFrequenciesUpdated;

        FrequencyConfiguration CurrentFrequency { get; }
        void FetchAvailableFrequencies();
        void FetchCurrentFrequency();

        List<FrequencyConfiguration> AvailableFrequencyConfigurations { get; }

        void SetFrequency(FrequencyConfiguration configuration, Action<bool> callback = null);
    }
}
