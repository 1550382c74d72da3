/*
 * Runs a full synchronization started by the user, with an in-progress flag and start and finish
 * events; the finish event carries the Result.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.PriceList
{
    public interface IFullSynchronizationByUserService
    {
        event EventHandler FullSyncByUserStarted;

        event EventHandler<ResultEventArgs> FullSyncByUserFinished;

        bool FullSynchronizationByUserInProgress { get; }

        Task<Result> FullSynchronizationByUser();
    }
}
