/*
 * Drives periodic sync with one thread-pool timer, which is created stopped. Restart derives the
 * first due time from the last stored sync and the current UTC time, then runs the timer with the
 * fixed period. Stop disables it. Each tick runs OnElapsed, which checks the signed-in account
 * before raising the event, so nothing fires until Restart has been called.
 */
using System;
using System.Threading;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Raises SynchronizationPeriodElapsed one period after the last sync, then every period until
    /// restarted or stopped. Nothing is raised while no account is signed in.
    /// </summary>
    internal sealed class SynchronizationTimerService : ISynchroniazationTimerService, IDisposable
    {
        private readonly ISynchronizationTimeRepository _synchronizationTimeRepository;
        private readonly IAccountService _accountService;
        private readonly IAccountContextService<ITimeConverter> _timeConverter;
        private readonly TimeSpan _period;
        private readonly object _locker = new object();
        private readonly Timer _timer;

        public event EventHandler SynchronizationPeriodElapsed;

        public SynchronizationTimerService(ISynchronizationTimeRepository synchronizationTimeRepository,
            IAccountService accountService,
            IAccountContextService<ITimeConverter> timeConverter,
            TimeSpan period)
        {
            _synchronizationTimeRepository = synchronizationTimeRepository ?? throw new ArgumentNullException(nameof(synchronizationTimeRepository));
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
            // The period becomes the timer's repeat interval, so zero or a negative value is
            // rejected.
            if (period <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(period));
            _period = period;
            // Infinite due time and period create the timer without starting it.
            _timer = new Timer(_ => OnElapsed(), null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// The first tick comes one period after the last stored sync, at once when that is already
        /// past, or one period from now when there was no sync yet.
        /// </summary>
        public void Restart()
        {
            var dueTime = _period;
            var lastSynchronizationTime = _synchronizationTimeRepository.GetLastSynchronizationTime();
            if (lastSynchronizationTime.HasValue)
            {
                var sinceLast = GetUtcNow() - lastSynchronizationTime.Value;
                // With a 10-minute period, a sync 4 minutes ago gives a 6-minute due time, and one
                // 12 minutes ago gives zero. A last sync in the future makes sinceLast negative,
                // which is clamped to zero, so the due time is the full period.
                dueTime = sinceLast >= _period ? TimeSpan.Zero : _period - (sinceLast < TimeSpan.Zero ? TimeSpan.Zero : sinceLast);
            }

            // The lock keeps Restart and Stop from interleaving their Change calls, so the last
            // caller decides the timer's state.
            lock (_locker)
            {
                _timer.Change(dueTime, _period);
            }
        }

        public void Stop()
        {
            lock (_locker)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void OnElapsed()
        {
            var current = _accountService.GetCurrentAccountContext();
            // A tick with no account context, or with a signed-out account, is dropped, and the
            // timer keeps running for the next tick.
            if (!current.HasValue || !current.Value.Account.IsLoggedIn())
                return;

            SynchronizationPeriodElapsed?.Invoke(this, EventArgs.Empty);
        }

        private DateTime GetUtcNow()
        {
            var timeConverter = _timeConverter.GetCurrentService();
            // When the account has a time converter, the local clock is converted through it;
            // otherwise the system UTC clock is used.
            return timeConverter.HasValue ? timeConverter.Value.ToUtc(DateTime.Now) : DateTime.UtcNow;
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
