/*
 * Runs a full synchronization, exposes an in-progress flag, and raises start and finish events,
 * the finish event carrying the Result.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.PriceList
{
    public interface IFullSynchronizationService
    {
        event EventHandler FullSyncStarted;

        event EventHandler<ResultEventArgs> FullSyncFinished;

        bool FullSynchronizationInProgress { get; }

        Task<Result> FullSynchronization();
    }
}
