/*
 * Exposes the available and current merge-method configurations, fetch methods that request them,
 * events announcing each update, and SetMergeMethod, whose optional callback receives a bool
 * result.
 */
using System;
using System.Collections.Generic;
using ZaldaNor.Packages.Response.GetConfigurationInfoResponses;



namespace ZaldaNor.Models.Interfaces.Configurations
{
    public interface IMergeMethodConfiguration
    {
        event Action AvailableMergeMethodsUpdated;
        event Action CurrentMergeMethodUpdated;


        List<MergeMethodConfiguration> AvailableMergeMethodConfigurations { get; }
        MergeMethodConfiguration CurrentMergeMethod { get; }



        void FetchAvailableMergeMethods();
        void FetchCurrentMergeMethod();
        void SetMergeMethod(MergeMethodConfiguration configuration, Action<bool> callback = null);
    }
}
