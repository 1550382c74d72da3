/*
 * Runs a full synchronization of the current account and the price list, started explicitly, when
 * the synchronization timer elapses, or when the network reports a connection. The constructor
 * subscribes to the timer and network events and Dispose removes both handlers, so an undisposed
 * instance keeps receiving them. Each trigger calls FullSynchronization, which goes through one
 * CommonTask built around FullSynchronizationImpl; that method raises the started event, awaits
 * DoSync and then raises the finished event with the result. With an account context, DoSync
 * refreshes the user, checks franchise orders and pushes pending sales before syncing the price
 * list; without one, it only syncs the price list.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.PriceList
{
    internal sealed class FullSynchronizationService : IFullSynchronizationService, IDisposable
    {
        private readonly IApplicationNetworkManager _applicationNetworkManager;
        private readonly ISynchroniazationTimerService _synchroniazationTimerService;
        private readonly IAccountContextService<IUserService> _userService;
        private readonly IAccountContextService<ISaleRegistrationService> _saleRegistrationService;
        private readonly IPriceList _priceList;
        private readonly IAccountService _accountService;
        private readonly IAccountContextService<InternetFranchise.IInternetFranchiseOrderService> _internetFranchiseOrderService;
        private readonly CommonTask<Result> _fullSynchronizationCommonTask;

        public FullSynchronizationService(
            IApplicationNetworkManager applicationNetworkManager,
            ISynchroniazationTimerService synchroniazationTimerService,
            IAccountContextService<IUserService> userService,
            IAccountContextService<ISaleRegistrationService> saleRegistrationService,
            IPriceList priceList,
            IAccountService accountService,
            IAccountContextService<InternetFranchise.IInternetFranchiseOrderService> internetFranchiseOrderService)
        {
            _applicationNetworkManager = applicationNetworkManager ?? throw new ArgumentNullException(nameof(applicationNetworkManager));
            _synchroniazationTimerService = synchroniazationTimerService ??
                                            throw new ArgumentNullException(nameof(synchroniazationTimerService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _saleRegistrationService = saleRegistrationService ??
                                       throw new ArgumentNullException(nameof(saleRegistrationService));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _internetFranchiseOrderService = internetFranchiseOrderService ?? throw new ArgumentNullException(nameof(internetFranchiseOrderService));
            _fullSynchronizationCommonTask = new CommonTask<Result>(FullSynchronizationImpl);
            _synchroniazationTimerService.SynchronizationPeriodElapsed += SynchroniazationTimerServiceOnSynchronizationPeriodElapsed;
            _applicationNetworkManager.NetworkConnectionStatusChanged += NetworkManagerOnNetworkConnectionStatusChanged;
        }

        private void NetworkManagerOnNetworkConnectionStatusChanged(object sender, NetworkConnectionStatusChangedArgs networkConnectionStatusChangedArgs)
        {
            // Disconnects are ignored. The returned task is not awaited, and unlike the timer
            // handler no demo-mode check is made here.
            if (networkConnectionStatusChangedArgs.Connected == false)
            {
                return;
            }

            FullSynchronization();
        }

        /// <summary>
        /// Declared async void because it is an event handler, so an exception from the awaited
        /// sync is not returned to the timer. Syncing is skipped only when an account context
        /// exists and is in demo mode; with no context it still runs.
        /// </summary>
        private async void SynchroniazationTimerServiceOnSynchronizationPeriodElapsed(object sender, EventArgs eventArgs)
        {
            if (_accountService.GetCurrentAccountContext().HasValue)
                if (_accountService.GetCurrentAccountContext().Value.IsDemoMode)
                    return;

            await FullSynchronization();
        }

        private async Task<Result> FullSynchronizationImpl()
        {
            // DoSync runs up to its first await before the flag is set. Without ConfigureAwait
            // here, the code after the await resumes on the captured context when there is one. If
            // DoSync faults, the flag stays true and no finished event is raised.
            var task = DoSync();
            FullSynchronizationInProgress = true;
            OnFullSyncStarted();
            var result = await task;
            FullSynchronizationInProgress = false;
            OnFullSyncFinished(result);
            return result;
        }

        private async Task<Result> DoSync()
        {
            if (_accountService.GetCurrentAccountContext().HasValue)
            {
                var context = _accountService.GetCurrentAccountContext().Value;
                // These steps run one after another: the orders check starts only after the user
                // reload completes.
                await _userService.GetService(context).LoadUser(_userService.GetService(context).User.Id, false).ConfigureAwait(false);
                await _internetFranchiseOrderService.GetService(context).CheckOrdersCountAsync().ConfigureAwait(false);
                // Called without await, unlike the two steps above.
                _saleRegistrationService.GetService(context).ForceAllSalesSending();
            }

            // The price list result becomes the result of the whole run; the account steps above
            // affect it only by throwing.
            return await _priceList.SynchronizeAsync().ConfigureAwait(false);
        }

        public event EventHandler FullSyncStarted;
        public event EventHandler<ResultEventArgs> FullSyncFinished;
        public bool FullSynchronizationInProgress { get; private set; }

        public Task<Result> FullSynchronization()
        {
            return _fullSynchronizationCommonTask.StartOrGetTask();
        }

        private void OnFullSyncStarted()
        {
            FullSyncStarted?.Invoke(this, EventArgs.Empty);
        }

        private void OnFullSyncFinished(Result e)
        {
            FullSyncFinished?.Invoke(this, new ResultEventArgs(e));
        }

        public void Dispose()
        {
            _synchroniazationTimerService.SynchronizationPeriodElapsed -= SynchroniazationTimerServiceOnSynchronizationPeriodElapsed;
            _applicationNetworkManager.NetworkConnectionStatusChanged -= NetworkManagerOnNetworkConnectionStatusChanged;
        }
    }
}
