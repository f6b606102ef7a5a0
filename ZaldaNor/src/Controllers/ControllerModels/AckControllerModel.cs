/*
 * Holds the resend state for one package that needs an acknowledgement. By default a send is
 * retried every 500 ms, up to 10 times. LastSent and PackageSentCount track the most recent send.
 */
using System;
using System.Net;

namespace ZaldaNor.Controllers.ControllerModels
{
    class AckControllerModel
    {
        internal ushort MessageId { get; set; }
        internal IPAddress Destination { get; set; }
        internal TimeSpan ResendDelay { get; set; } = TimeSpan.FromMilliseconds(500);
        internal int TimesToRetry { get; set; } = 10;

        internal Action<bool> CallbackFunction { get; set; }
        internal DateTime LastSent { get; set; }

        internal int PackageSentCount { get; set; }
    }
}
