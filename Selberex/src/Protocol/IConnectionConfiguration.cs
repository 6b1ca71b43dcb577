/*
 * Protocol connection settings: base URL, access token and scheduler.
 */
using System;

namespace Selberex.Protocol
{
    public interface IConnectionConfiguration
    {
        Uri BaseUrl { get; }
        string AccessToken { get; }
        ProtocolScheduler Scheduler { get; }
    }
}
