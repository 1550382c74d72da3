/*
 * Fetches information about the current app version asynchronously.
 */
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Infrastructure
{
    public interface IAppCheckUpdateService
    {
        Task<CurrentVersionInfo> GetVersionInfo();
    }
}
