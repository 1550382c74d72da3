using System;
using System.Threading;
using Cydevel.Core.Api;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Login;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Tells the server at a fixed period that the signed-in account is alive. A beat is skipped
    /// while nobody is signed in or in demo mode; a failing beat is logged and the next one still
    /// runs.
    /// </summary>
    public sealed class HeartBeatService : IHeartBeatService, IDisposable
    {
        private static readonly TimeSpan _period = TimeSpan.FromMinutes(5);

        private readonly IAccountService _accountService;
        private readonly IAccountContextService<INetworkManager> _networkManager;
        private readonly ILogger _logger;
        private readonly object _locker = new object();
        private Timer _timer;
        private int _beating;

        public HeartBeatService(IAccountService accountService, IAccountContextService<INetworkManager> networkManager, ILogger logger)
        {
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Beats at once and then every period; calling it again while started does nothing.
        /// </summary>
        public void Start()
        {
            lock (_locker)
            {
                if (_timer != null)
                {
                    return;
                }

                _timer = new Timer(_ => Beat(), null, TimeSpan.Zero, _period);
            }
        }

        private async void Beat()
        {
            // A slow beat is not overlapped by the next tick.
            if (Interlocked.Exchange(ref _beating, 1) == 1)
            {
                return;
            }

            try
            {
                var authorized = _accountService.IsAuthorized();
                if (!authorized.IsAuthorized)
                {
                    return;
                }

                var result = await _networkManager.GetService(authorized.AccountContext.Value).HeartBeat().ConfigureAwait(false);
                if (result.Failure)
                {
                    _logger.Log("HEARTBEAT: " + result.Error);
                }
            }
            catch (Exception e)
            {
                _logger.Log("HEARTBEAT: " + e.Message);
            }
            finally
            {
                Interlocked.Exchange(ref _beating, 0);
            }
        }

        public void Dispose()
        {
            lock (_locker)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
