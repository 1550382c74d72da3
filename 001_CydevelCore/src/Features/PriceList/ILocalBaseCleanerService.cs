/*
 * Clears the local database asynchronously and announces it through an event.
 */
using System;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.PriceList
{
    public interface ILocalBaseCleanerService
    {
        Task CleanLocalBase();

        event EventHandler LocalBaseCleaned;
    }
}
