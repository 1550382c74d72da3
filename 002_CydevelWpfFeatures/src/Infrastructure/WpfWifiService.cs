/*
 * Lists the machine's IPv4 addresses as strings, found by resolving its own host name through DNS,
 * in a new list on each call.
 */
using Cydevel.Core.Features.Fiscal;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// Сервис для wifi.
    /// </summary>
    internal sealed class WpfWifiService : IWifiService
    {
        public List<string> GetAllIpAddresses()
        {
            var list = new List<string>();

            // With no network available, the list comes back empty without any DNS lookup. IPv6
            // entries are dropped below.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return list;
            }

            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());

            foreach (var address in host.AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    list.Add(address.ToString());
                }
            }

            return list;
        }
    }
}
