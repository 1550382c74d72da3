/*
 * Event data carrying one flag that tells handlers whether the network connection is now
 * established.
 */
using System;

namespace Cydevel.Core.Api
{
    public sealed class NetworkConnectionStatusChangedArgs : EventArgs
    {
        public bool Connected { get; }

        public NetworkConnectionStatusChangedArgs(bool connected)
        {
            Connected = connected;
        }
    }
}
