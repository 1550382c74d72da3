/*
 * Wraps the full synchronization so that a run started by the user gets its own in-progress flag
 * and its own started and finished events. Every call to FullSynchronizationByUser goes through
 * one CommonTask built around FullSynchronizationByUserImpl, whose work is a call to the shared
 * synchronization service.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.PriceList
{
    internal sealed class FullSynchronizationByUserService : IFullSynchronizationByUserService
    {
        private readonly IFullSynchronizationService _fullSynchronizationService;
        private readonly CommonTask<Result> _fullSynchronizationByUserCommonTask;

        public FullSynchronizationByUserService(IFullSynchronizationService fullSynchronizationService)
        {
            _fullSynchronizationService = fullSynchronizationService ?? throw new ArgumentNullException(nameof(fullSynchronizationService));
            _fullSynchronizationByUserCommonTask = new CommonTask<Result>(FullSynchronizationByUserImpl);
        }

        public event EventHandler FullSyncByUserStarted;
        public event EventHandler<ResultEventArgs> FullSyncByUserFinished;

        private async Task<Result> FullSynchronizationByUserImpl()
        {
            // The sync is started before the flag is set and the started event raised. Because of
            // ConfigureAwait(false), the code after the await may resume on another thread, so the
            // flag reset and the finished event are not tied to the caller's context; if the task
            // faults, those later steps are skipped.
            var task = _fullSynchronizationService.FullSynchronization().ConfigureAwait(false);
            FullSynchronizationByUserInProgress = true;
            OnFullSyncByUserStarted();
            var result = await task;
            FullSynchronizationByUserInProgress = false;
            OnFullSyncByUserFinished(new ResultEventArgs(result));
            return result;
        }

        public bool FullSynchronizationByUserInProgress { get; private set; }

        public Task<Result> FullSynchronizationByUser()
        {
            return _fullSynchronizationByUserCommonTask.StartOrGetTask();
        }

        private void OnFullSyncByUserStarted()
        {
            FullSyncByUserStarted?.Invoke(this, EventArgs.Empty);
        }

        private void OnFullSyncByUserFinished(ResultEventArgs e)
        {
            FullSyncByUserFinished?.Invoke(this, e);
        }
    }
}
