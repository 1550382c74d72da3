/*
 * Lists the device's IP addresses as strings.
 */
using System.Collections.Generic;

namespace Cydevel.Core.Features.Fiscal
{
    public interface IWifiService
    {
        List<string> GetAllIpAddresses();
    }
}
