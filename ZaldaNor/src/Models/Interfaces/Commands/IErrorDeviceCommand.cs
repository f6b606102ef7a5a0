/*
 * Declares a fetch-and-notify contract for device errors. FetchCurrentErrors returns nothing, so
 * callers read Errors when ErrorsUpdated fires.
 */
using System;
using System.Collections.Generic;
using ZaldaNor.Packages.Response.CommandResponses;

namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface IErrorDeviceCommand
    {
        event Action ErrorsUpdated;
        void FetchCurrentErrors();
        void ClearErrors();

        List<ErrorClass> Errors { get; }
    }
}
