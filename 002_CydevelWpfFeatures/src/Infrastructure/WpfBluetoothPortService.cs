using Cydevel.Core.Features.Fiscal;
using System.Threading.Tasks;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// Сервис для поиска Bluetooth COM портов.
    /// </summary>
    internal sealed class WpfBluetoothPortService : IBluetoothPortService
    {
        public Task<string[][]> GetAvailableDevices()
        {
            return Task.FromResult(new string[0][]);
        }
    }
}
