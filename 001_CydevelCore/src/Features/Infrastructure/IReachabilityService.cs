/*
 * Tracks network connectivity and raises an event when the status changes. It also checks whether
 * a host is reachable and lets callers wait for an internet connection.
 */
using System;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Infrastructure
{
    public interface IReachabilityService
    {
        event EventHandler ConnectivityStatusChanged;

        ConnectivityStatus ConnectivityStatus { get; }

        Task<bool> IsHostReachable(string host);

        Task WaitInternetConnection();
    }
}
