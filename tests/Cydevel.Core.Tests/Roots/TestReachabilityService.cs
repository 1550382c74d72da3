/*
 * Reports the network as reachable over Wi-Fi: every host check completes true. This class never
 * raises the change event, so the status it reports never changes.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Tests.Roots
{
    public sealed class TestReachabilityService : ReachabilityService
    {
        public override event EventHandler ConnectivityStatusChanged;

        public override ConnectivityStatus ConnectivityStatus => ConnectivityStatus.Wifi;

        public override Task<bool> IsHostReachable(string host) => Task.FromResult(true);
    }
}
