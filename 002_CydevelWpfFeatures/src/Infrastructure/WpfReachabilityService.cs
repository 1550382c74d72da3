using System;
using System.Threading.Tasks;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// Always reports connected (the desktop's network counts as Wi-Fi, the one non-mobile connected
    /// state) and every host as reachable; the status event is never raised here.
    /// </summary>
    internal sealed class WpfReachabilityService : ReachabilityService
    {
        public override ConnectivityStatus ConnectivityStatus => ConnectivityStatus.Wifi;

        public override event EventHandler ConnectivityStatusChanged;

        public override Task<bool> IsHostReachable(string host)
        {
            return Task.FromResult(true);
        }
    }
}
