using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.Sale
{
    /// <summary>
    /// Sends completed sales to the server. A completed sale stays in the sale repository until
    /// the server accepts it, and is posted when it is registered, when sending is forced, and
    /// every minute; each accepted sale is removed from the repository.
    /// </summary>
    internal sealed class SaleRegistrationService : ISaleRegistrationService, IDisposable
    {
        private static readonly TimeSpan _retryPeriod = TimeSpan.FromMinutes(1);

        private readonly ISaleRepository _saleRepository;
        private readonly INetworkManager _networkManager;
        private readonly IUserService _userService;
        private readonly ListDataProxy<Database.AccountDatabase.Entities.Sale> _unsendedSales;
        private readonly SemaphoreSlim _sending = new SemaphoreSlim(1, 1);
        private readonly Timer _retryTimer;
        private IReadOnlyList<Database.AccountDatabase.Entities.Sale> _unsended;

        public SaleRegistrationService(ISaleRepository saleRepository, INetworkManager networkManager, IUserService userService)
        {
            _saleRepository = saleRepository ?? throw new ArgumentNullException(nameof(saleRepository));
            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _unsendedSales = new ListDataProxy<Database.AccountDatabase.Entities.Sale>(() => _unsended ?? (_unsended = LoadUnsended()));
            _retryTimer = new Timer(_ => ForceAllSalesSending(), null, _retryPeriod, _retryPeriod);
        }

        public event EventHandler SaleRegistered;
        public event EventHandler SaleDeletedManually;

        public IListData<Database.AccountDatabase.Entities.Sale> UnsendedSales => _unsendedSales;

        /// <summary>
        /// The sale has already been stored as completed by the current sale service; here it
        /// joins the queue and sending starts without being awaited.
        /// </summary>
        public Task RegisterSale(Domain.Sale sale)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));

            Reload();
            SaleRegistered?.Invoke(this, EventArgs.Empty);
            ForceAllSalesSending();
            return Task.CompletedTask;
        }

        public void ForceAllSalesSending() => Task.Run(SendAll);

        public void DeleteSale(Domain.Sale sale)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));

            _saleRepository.DeleteSale(sale).Wait();
            Reload();
            SaleDeletedManually?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _retryTimer.Dispose();
        }

        /// <summary>
        /// One pass at a time, oldest sale first; a pass stops at the first sale the server does
        /// not accept, so the rest wait for the next one.
        /// </summary>
        private async Task SendAll()
        {
            if (!await _sending.WaitAsync(0).ConfigureAwait(false))
                return;
            try
            {
                foreach (var sale in LoadUnsendedDomain())
                {
                    var result = await _networkManager.SendSale(sale).ConfigureAwait(false);
                    if (result.Failure)
                        break;
                    await _saleRepository.DeleteSale(sale).ConfigureAwait(false);
                    Reload();
                }
            }
            catch
            {
                // The sales stay in the repository and are tried again on the next pass.
            }
            finally
            {
                _sending.Release();
            }
        }

        private IReadOnlyList<Domain.Sale> LoadUnsendedDomain()
        {
            var user = _userService.User;
            return user == null
                ? new Domain.Sale[0]
                : _saleRepository.GetCompletedSales(user.Id).OrderBy(t => t.SellTimeUTC).ToList();
        }

        private IReadOnlyList<Database.AccountDatabase.Entities.Sale> LoadUnsended()
        {
            return LoadUnsendedDomain().Select(t => t.ToEntity()).ToList();
        }

        private void Reload()
        {
            _unsended = LoadUnsended();
            _unsendedSales.SourceChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
