using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.Refund
{
    /// <summary>
    /// Sends the refunds that could not be posted at once. They wait in the refund repository and
    /// are posted again when one is registered, when sending is forced, and every minute; each
    /// one the server accepts is removed from the repository.
    /// </summary>
    internal sealed class RefundRegistrationService : IRefundRegistrationService, IDisposable
    {
        private static readonly TimeSpan _retryPeriod = TimeSpan.FromMinutes(1);

        private readonly IRefundRepository _refundRepository;
        private readonly INetworkManager _networkManager;
        private readonly IUserService _userService;
        private readonly ListDataProxy<Api.Cydevel.Data.Refund> _unsendedRefunds;
        private readonly SemaphoreSlim _sending = new SemaphoreSlim(1, 1);
        private readonly Timer _retryTimer;
        private IReadOnlyList<Api.Cydevel.Data.Refund> _unsended;

        public RefundRegistrationService(IRefundRepository refundRepository, INetworkManager networkManager, IUserService userService)
        {
            _refundRepository = refundRepository ?? throw new ArgumentNullException(nameof(refundRepository));
            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _unsendedRefunds = new ListDataProxy<Api.Cydevel.Data.Refund>(() => _unsended ?? (_unsended = LoadUnsended()));
            _retryTimer = new Timer(_ => ForceAllRefundsSending(), null, _retryPeriod, _retryPeriod);
        }

        public event EventHandler RefundRegistered;

        public IListData<Api.Cydevel.Data.Refund> UnsendedRefunds => _unsendedRefunds;

        public async Task RegisterRefund(Api.Cydevel.Data.Refund refund)
        {
            if (refund == null)
                throw new ArgumentNullException(nameof(refund));

            await _refundRepository.InsertOrUpdateRefund(refund).ConfigureAwait(false);
            Reload();
            RefundRegistered?.Invoke(this, EventArgs.Empty);
            ForceAllRefundsSending();
        }

        public void ForceAllRefundsSending() => Task.Run(SendAll);

        public void Dispose()
        {
            _retryTimer.Dispose();
        }

        /// <summary>
        /// One pass at a time; a pass stops at the first refund the server does not accept, so
        /// the rest wait for the next one.
        /// </summary>
        private async Task SendAll()
        {
            if (!await _sending.WaitAsync(0).ConfigureAwait(false))
                return;
            try
            {
                foreach (var refund in LoadUnsended())
                {
                    var result = await _networkManager.PostRefund(refund).ConfigureAwait(false);
                    if (result.Failure)
                        break;
                    await _refundRepository.DeleteRefund(refund).ConfigureAwait(false);
                    Reload();
                }
            }
            catch
            {
                // The refunds stay in the repository and are tried again on the next pass.
            }
            finally
            {
                _sending.Release();
            }
        }

        private IReadOnlyList<Api.Cydevel.Data.Refund> LoadUnsended()
        {
            var user = _userService.User;
            return user == null
                ? new Api.Cydevel.Data.Refund[0]
                : _refundRepository.GetUnsendedRefunds(user.Id).ToList();
        }

        private void Reload()
        {
            _unsended = LoadUnsended();
            _unsendedRefunds.SourceChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
