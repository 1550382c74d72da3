/*
 * Refunds for sales from the current department, using one shared state across a sequence of
 * calls. GetSalesForRefund lists the sales. GetRefund or GetRefundAll asks the server for a refund
 * template and splits its sum between cash and cashless in the same proportion as the original
 * payment. SetCashRefund or SetCashlessRefund can move money between those two parts while keeping
 * their total. GetRefundDomainSaleForFiscal turns the refund into a domain sale. SendRefund or
 * SendRefundAll posts it; if the post fails, the refund is stored and registered locally instead,
 * and in both branches the local stock is increased and the public flags are updated.
 */
namespace Cydevel.Core.Features.Refund
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Api;
    using Api.Cydevel.Data;
    using Features.Infrastructure;
    using Helpers;
    using Cydevel.Core.Features.Analytics;
    using Cydevel.Core.Features.PriceList;
    using Cydevel.Core.Features.Sale.Domain;
    using Cydevel.Core.Features.User;
    using ILogger = Cydevel.Core.Features.Analytics.ILogger;
    using Payment = Cydevel.Core.Features.Sale.Domain.Payment;

    internal sealed class RefundService : IRefundService
    {
        private readonly INetworkManager _networkManager;

        private readonly IUserService _userService;

        private readonly ITimeConverter _timeConverter;

        private readonly IPriceList _priceList;

        private readonly IAnalyticsService _analyticsService;

        private readonly IRefundRepository _refundRepository;

        private readonly IRefundRegistrationService _refundRegistrationService;

        private readonly ILogger _logger;

        public RefundService(
            INetworkManager networkManager,
            IUserService userService,
            ITimeConverter timeConverter,
            IPriceList priceList,
            IAnalyticsService analyticsService,
            IRefundRepository refundRepository,
            IRefundRegistrationService refundRegistrationService,
            ILogger logger)
        {
            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _refundRepository = refundRepository ?? throw new ArgumentNullException(nameof(refundRepository));
            _refundRegistrationService = refundRegistrationService ?? throw new ArgumentNullException(nameof(refundRegistrationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<Result<List<StatisticSale>>> GetSalesForRefund(DateTime startDate, DateTime finishDate)
        {
            // Only sales of the signed-in user's current department are requested; the two null
            // arguments leave the other filters of GetSales unset.
            var departmentId = _userService.CurrentDepartment.Id;
            // The caller passes local times, and they are converted to UTC before they reach the
            // network call.
            startDate = _timeConverter.ToUtc(startDate);
            finishDate = _timeConverter.ToUtc(finishDate);

            return await _networkManager.GetSales(startDate, finishDate, null, null, new[] { departmentId });
        }

        /// <summary>
        /// SendRefund sets this before posting and RefundItemIdAfterSending only at the end of
        /// either branch, so the two differ if that method throws partway through.
        /// </summary>
        public long RefundItemIdBeforeSending { get; private set; }

        public long RefundItemIdAfterSending { get; private set; }

        public bool RefundItemWasRefunded { get; private set; }

        public bool RefundAllWasRefunded { get; private set; }

        public string EvotorRefundReceiptUuid { get; set; }

        /// <summary>
        /// The window runs from local midnight yesterday to 23:59:59 today, e.g. a call at 10:00 on
        /// day D covers D-1 00:00:00 to D 23:59:59, and the overload then converts both ends to
        /// UTC.
        /// </summary>
        public Task<Result<List<StatisticSale>>> GetSalesForRefund()
        {
            var startDate = DateTime.Now.AddDays(-1).Date;
            var finishDate = DateTime.Now.Date.Add(new TimeSpan(23, 59, 59));
            return GetSalesForRefund(startDate, finishDate);
        }

        public decimal GetInitialRefundAmound(StatisticSale sale, StatisticItem saleItem)
        {
            // A whole-number quantity starts the refund at one unit and a fractional quantity
            // starts at the full amount: 3 gives 1, 2.5 gives 2.5, and 0 also gives 1 because 0 %
            // 1 is 0.
            return saleItem.Amount % decimal.One == 0 ? decimal.One : saleItem.Amount;
        }

        public async Task<Result<Refund>> GetRefund(StatisticSale sale, StatisticItem saleItem, decimal amount)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));

            if (saleItem == null)
                throw new ArgumentNullException(nameof(saleItem));

            // An item that is already marked refunded is rejected before any network call is made.
            if (saleItem.IsRefunded)
                throw new ArgumentException(nameof(saleItem));

            // The accepted range is 0 to the sold quantity inclusive, so a zero amount passes this
            // check.
            if (amount < decimal.Zero || amount > saleItem.Amount)
                throw new ArgumentOutOfRangeException(nameof(amount));

            // The server computes the refund sum and bonus for this item and quantity; the local
            // code only splits that sum by payment kind.
            var result = await _networkManager.GetRefundTemplate(sale.Id, saleItem.Id, amount);

            // A failed template keeps the failure information but carries a null Refund.
            if (result.Failure)
                return result.ChangeValue<Refund>(null);

            var sum = sale.PaymentCash + sale.PaymentCashless;

            // This is the cash share of the original payment; if cash and cashless were both zero,
            // all of the refund goes to cash. Example: cash 300 and cashless 700 give 0.3, so a
            // refund sum of 150 yields Cash = RoundPrice(45) and Cashless = 105.
            var cashRatio = sum == decimal.Zero ? decimal.One : sale.PaymentCash / sum;

            // When the sale used another payment type, the whole sum goes to Other with that type
            // and no split is made. Cashless is computed as the remainder so that Cash + Cashless
            // equals RefundSum exactly after rounding.
            return result.ChangeValue(new Refund
            {
                SaleId = result.Value.SaleId,
                ItemId = result.Value.ItemId,
                Amount = amount,
                Payment = sale.PaymentOther > decimal.Zero ? new RefundPayment
                {
                    Other = result.Value.RefundSum,
                    OtherPaymentType = sale.PaymentOtherPaymentType,
                    Bonus = result.Value.RefundBonus
                } : new RefundPayment
                {
                    Cash = ValuesConverter.RoundPrice(cashRatio * result.Value.RefundSum),
                    Cashless = result.Value.RefundSum - ValuesConverter.RoundPrice(cashRatio * result.Value.RefundSum),
                    Bonus = result.Value.RefundBonus
                }
            });
        }

        /// <summary>
        /// This has the same flow as GetRefund but covers the whole sale; ItemId and Amount are
        /// left unset, and the two-argument GetRefundDomainSaleForFiscal does not read Amount.
        /// </summary>
        public async Task<Result<Refund>> GetRefundAll(StatisticSale sale)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));

            var result = await _networkManager.GetRefundTemplate(sale.Id);

            if (result.Failure)
                return result.ChangeValue<Refund>(null);

            var sum = sale.PaymentCash + sale.PaymentCashless;

            var cashRatio = sum == decimal.Zero ? decimal.One : sale.PaymentCash / sum;

            return result.ChangeValue(new Refund
            {
                SaleId = result.Value.SaleId,
                Payment = sale.PaymentOther > decimal.Zero ? new RefundPayment
                {
                    Other = result.Value.RefundSum,
                    OtherPaymentType = sale.PaymentOtherPaymentType,
                    Bonus = result.Value.RefundBonus
                } : new RefundPayment
                {
                    Cash = ValuesConverter.RoundPrice(cashRatio * result.Value.RefundSum),
                    Cashless = result.Value.RefundSum - ValuesConverter.RoundPrice(cashRatio * result.Value.RefundSum),
                    Bonus = result.Value.RefundBonus
                }
            });
        }

        /// <summary>
        /// Builds a single-item domain sale for the refunded quantity with a fresh Guid and no
        /// sale-level discount. A non-null components list replaces the item's own components, and
        /// the payment comes from the refund's split.
        /// </summary>
        public Features.Sale.Domain.Sale GetRefundDomainSaleForFiscal(StatisticSale sale, StatisticItem item, Refund refund,
            List<SaleItemComponent> components)
        {
            // The item discount is scaled by the refunded share of the quantity: a quantity of 4
            // with a discount of 20, refunding 1, gives a ratio of 0.25 and a discount of 5.
            var itemRefundRatio = refund.Amount.Value / item.Amount;
            var discount = ValuesConverter.RoundPrice(item.Discount * itemRefundRatio);

            return new Features.Sale.Domain.Sale(
                Guid.NewGuid(),
                sale.OutletId,
                sale.SellerId,
                decimal.Zero,
                DiscountType.Absolute,
                new[]
                {
                    new SaleItem(
                        Guid.NewGuid(),
                        item.ProductId,
                        item.Title,
                        item.PricePerUnit,
                        item.PricePerUnit,
                        DiscountType.Absolute,
                        discount,
                        refund.Amount.Value,
                        item.UnitTitle,
                        item.BaseToUnitRatio,
                        components?.ToArray() ?? item.Components,
                        item.Barcodes.Select(t => new ProductBarcode { Value = t }).ToArray(),
                        item.Article,
                        item.IsPriceSetManually,
                        item.IsMarked,
                        item.IsExcisable,
                        item.MarkingCode)
                },
                new Payment(
                    refund.Payment.Cash,
                    refund.Payment.Cashless,
                    decimal.Zero,
                    refund.Payment.Other,
                    refund.Payment.OtherPaymentType,
                    null));
        }

        public Features.Sale.Domain.Sale GetRefundDomainSaleForFiscal(StatisticSale sale, Refund refund)
        {
            // The Features.Sale.Domain.Sale built here carries the refund, not a new sale. It gets a fresh
            // Guid and a zero sale-level discount.
            return new Features.Sale.Domain.Sale(
                Guid.NewGuid(), 
                sale.OutletId, 
                sale.SellerId, 
                decimal.Zero, 
                DiscountType.Absolute, 
                sale.Items.Where(t => !t.IsRefunded).Select(t => t.ToDomain()).ToArray(),
                new Payment(
                    refund.Payment.Cash,
                    refund.Payment.Cashless,
                    decimal.Zero,
                    refund.Payment.Other,
                    refund.Payment.OtherPaymentType,
                    null));
        }

        /// <summary>
        /// Keeps the Cash + Cashless total fixed: cash becomes the given value and cashless gets
        /// the rest. Example: 45 + 105 with cashRefund 100 becomes 100 + 50. The value must lie
        /// between 0 and that total.
        /// </summary>
        public void SetCashRefund(Refund refund, decimal cashRefund)
        {
            if (refund == null)
                throw new ArgumentNullException(nameof(refund));

            if (cashRefund < decimal.Zero || cashRefund > refund.Payment.Cash + refund.Payment.Cashless)
                throw new ArgumentOutOfRangeException(nameof(cashRefund));

            // Cashless has to be computed before Cash is overwritten, because the sum uses the old
            // cash value.
            refund.Payment.Cashless = refund.Payment.Cash + refund.Payment.Cashless - cashRefund;
            refund.Payment.Cash = cashRefund;
        }

        /// <summary>
        /// The mirror of SetCashRefund: cashless is set, cash gets the remainder, and the total is
        /// unchanged.
        /// </summary>
        public void SetCashlessRefund(Refund refund, decimal cashlessRefund)
        {
            if (refund == null)
                throw new ArgumentNullException(nameof(refund));

            if (cashlessRefund < decimal.Zero || cashlessRefund > refund.Payment.Cash + refund.Payment.Cashless)
                throw new ArgumentOutOfRangeException(nameof(cashlessRefund));

            // The same ordering applies here: Cash is derived from the old pair before Cashless is
            // replaced.
            refund.Payment.Cash = refund.Payment.Cash + refund.Payment.Cashless - cashlessRefund;
            refund.Payment.Cashless = cashlessRefund;
        }

        public async Task<Result<StatisticSale>> SendRefund(StatisticSale sale, StatisticItem saleItem, Refund refund)
        {
            // The flag is reset and the before-id is recorded ahead of the post, so a stale true
            // value from an earlier refund cannot remain.
            RefundItemIdBeforeSending = saleItem.Id;
            RefundItemWasRefunded = false;

            // Each send gets a new surrogate id and is stamped with the current user's server id.
            refund.SurrogateId = Guid.NewGuid();
            refund.UserServerId = _userService.User.Id;

            var result = await _networkManager.PostRefund(refund);

            // On success, stock and analytics are updated, and the sale is fetched again so the
            // caller sees the server's refunded state; if that fetch fails, the sale passed in is
            // returned unchanged.
            if (result.Success)
            {
                await UpdateOfflineStoreAmount(saleItem, refund);
                _analyticsService.RefundCompleted(sale.Id, saleItem);

                RefundItemIdAfterSending = saleItem.Id;
                RefundItemWasRefunded = true;

                var resultGetSale = await _networkManager.GetSale(sale.Id);

                if (resultGetSale.Success)
                    return resultGetSale;

                return new Result<StatisticSale>(sale);
            }

            // When the post fails, the refund is written to the local repository through the
            // logger's LogMethodAsync callback, and it is then registered. The caller still
            // receives the original sale in a new Result, not the failed post result.
            await _logger.LogMethodAsync(
                    nameof(SendRefund),
                    new Dictionary<string, object> { ["Id"] = sale.Id },
                    null,
                    async () =>
                    {
                        await _refundRepository.InsertOrUpdateRefund(refund);
                    });

            await _refundRegistrationService.RegisterRefund(refund);
            // The local stock and the flags are updated in this branch as well, so they do not
            // depend on the outcome of the post.
            await UpdateOfflineStoreAmount(saleItem, refund);
            _analyticsService.RefundCompleted(sale.Id, saleItem);

            RefundItemIdAfterSending = saleItem.Id;
            RefundItemWasRefunded = true;

            return new Result<StatisticSale>(sale);
        }

        public async Task<Result<StatisticSale>> SendRefundAll(StatisticSale sale, Refund refund)
        {
            // As in SendRefund, a new surrogate id and the user id are set before posting, and the
            // flag is cleared first.
            refund.SurrogateId = Guid.NewGuid();
            refund.UserServerId = _userService.User.Id;

            RefundAllWasRefunded = false;

            var result = await _networkManager.PostRefund(refund);

            if (result.Success)
            {
                // This whole-sale overload adds back every not-yet-refunded item; no analytics
                // event is sent in this method.
                await UpdateOfflineStoreAmount(sale, refund);
                RefundAllWasRefunded = true;

                var resultGetSale = await _networkManager.GetSale(sale.Id);

                if (resultGetSale.Success)
                    return resultGetSale;

                return new Result<StatisticSale>(sale);
            }

            await _logger.LogMethodAsync(
                nameof(SendRefund),
                new Dictionary<string, object> { ["Id"] = sale.Id },
                null,
                async () =>
                {
                    await _refundRepository.InsertOrUpdateRefund(refund);
                });

            // Local registration follows the repository write, as in the single-item path.
            await _refundRegistrationService.RegisterRefund(refund);
            await UpdateOfflineStoreAmount(sale, refund);
            RefundAllWasRefunded = true;

            return new Result<StatisticSale>(sale);
        }

        private async Task UpdateOfflineStoreAmount(StatisticItem saleItem, Refund refund)
        {
            // Local stock is changed only when the price list is synchronized; otherwise the
            // refund leaves it untouched.
            if (!_priceList.IsSynchronized)
                return;

            // The method waits until the list is ready before looking up products in it.
            await _priceList.GetReadyList();
            var priceListItem = _priceList.GetPriceListItemByServerId(saleItem.ProductId);

            // The refunded quantity is converted to base units, e.g. 2 units with a ratio of 0.5
            // adds 1; a product missing from the price list is skipped.
            priceListItem?.IncreaseAmount(refund.Amount.Value * saleItem.BaseToUnitRatio, saleItem.Components);
        }

        private async Task UpdateOfflineStoreAmount(StatisticSale sale, Refund refund)
        {
            if (!_priceList.IsSynchronized)
                return;

            await _priceList.GetReadyList();
            // The refunded flags come from the sale object passed in, so items it already marks as
            // refunded are not added back a second time.
            foreach (var saleItem in sale.Items.Where(t => !t.IsRefunded))
            {
                var priceListItem = _priceList.GetPriceListItemByServerId(saleItem.ProductId);

                // As in the single-item path, the quantity is converted to base units.
                priceListItem?.IncreaseAmount(saleItem.Amount * saleItem.BaseToUnitRatio, saleItem.Components);
            }
        }
    }
}
