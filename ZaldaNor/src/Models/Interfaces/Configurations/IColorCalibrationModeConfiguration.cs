/*
 * Pairs two fetch-and-notify contracts, one for the available color calibration configurations and
 * one for the current one, each with its own event. SetColorCalibrationMode takes one
 * configuration and an optional Action<bool> callback for the result.
 */
using System;
using System.Collections.Generic;
using ZaldaNor.Packages.Response.GetConfigurationInfoResponses;

namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IColorCalibrationModeConfiguration
    {
        event Action AvailableColorCalibrationModesUpdated;
        event Action CurrentColorCalibrationModeUpdated;
        List<ColorCalibrationConfiguration> AvailableColorCalibrationConfigurations { get; }
        ColorCalibrationConfiguration CurrentColorCalibrationMode { get; }

        void FetchAvailableColorCalibrationModes();
        void FetchCurrentColorCalibrationMode();
        void SetColorCalibrationMode(ColorCalibrationConfiguration configuration, Action<bool> callback = null);
    }
}
