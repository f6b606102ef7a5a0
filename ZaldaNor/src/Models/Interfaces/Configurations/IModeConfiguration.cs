/*
 * Exposes the available and current mode configurations, fetch methods that request them, events
 * announcing updates, and SetMode, whose optional callback receives a bool result.
 */
using System;
using System.Collections.Generic;
using ZaldaNor.Packages.Response.GetConfigurationInfoResponses;



namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IModeConfiguration
    {
        event Action AvailableModesUpdated;
        event Action CurrentModeUpdated;


        List<ModeConfiguration> AvailableModeConfigurations { get; }
        ModeConfiguration CurrentMode { get; }



        void FetchAvailableModes();
        void FetchCurrentMode();
        void SetMode(ModeConfiguration configuration, Action<bool> callback = null);
    }
}
