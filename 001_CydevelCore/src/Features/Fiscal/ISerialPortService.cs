/*
 * Lists serial ports through per-platform methods: a number-to-name map on Windows, nested int
 * arrays on Android, and an asynchronous port query.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fiscal.Atol10;

namespace Cydevel.Core.Features.Fiscal
{
    public interface ISerialPortService
    {
        Dictionary<int, string> GetAvailablePortsWpf();
        int[][] GetAvailablePortsDroid();
        Task<AtolComPort> GetAtolComPortsWpf();
    }
}
