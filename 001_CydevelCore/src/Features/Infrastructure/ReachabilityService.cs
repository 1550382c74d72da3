using System;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Base of the platforms' reachability services: they report the connection state and its
    /// changes, and this class waits for a connection from them.
    /// </summary>
    public abstract class ReachabilityService : IReachabilityService
    {
        public abstract event EventHandler ConnectivityStatusChanged;

        public abstract ConnectivityStatus ConnectivityStatus { get; }

        public abstract Task<bool> IsHostReachable(string host);

        public Task WaitInternetConnection()
        {
            if (ConnectivityStatus != ConnectivityStatus.Disconnected)
            {
                return Task.CompletedTask;
            }

            var connected = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler handler = null;
            handler = (sender, args) =>
            {
                if (ConnectivityStatus != ConnectivityStatus.Disconnected)
                {
                    ConnectivityStatusChanged -= handler;
                    connected.TrySetResult(true);
                }
            };
            ConnectivityStatusChanged += handler;

            // The state may have changed between the first check and the subscription.
            handler(this, EventArgs.Empty);

            return connected.Task;
        }
    }
}
