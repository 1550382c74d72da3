/*
 * Models one point-of-sale receipt: line items, a sale-wide discount held either as a fraction or
 * as an absolute amount, an optional referral card, and a mutable Payment split into cash,
 * cashless, bonus and other parts. Every item, discount and referral change first moves the
 * payment total through AddSumm or SubtractSumm and then calls ValidatePayment, which throws
 * PaymentValidationException unless the payment total matches the total recomputed from items and
 * discount. Once the sale is completed, item and tender changes throw. GetMergedDiscountItems
 * folds all discounts into per-item absolute discounts, and the GetAlreadyInSale methods count how
 * much of a product, including inside composite products, the sale already uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Sale.Domain
{
    public sealed class Sale : IReadOnlySale
    {
        /// <summary>
        /// Thrown by ValidatePayment when the payment total and the recomputed total disagree; it
        /// derives from InvalidOperationException, so handlers for that type also catch it, and
        /// SaleId tells which sale failed.
        /// </summary>
        public class PaymentValidationException : InvalidOperationException
        {
            public Guid SaleId { get; private set; }

            public PaymentValidationException(Guid saleId, string message)
                : base(message)
            {
                SaleId = saleId;
            }
        }

        /// <summary>
        /// Newest items sit first, because AddItem and UpdateItem insert at index 0;
        /// GetMergedDiscountItems relies on this order when it picks the first item to adjust by a
        /// cent.
        /// </summary>
        private readonly List<SaleItem> _items;
        /// <summary>
        /// Never replaced, only changed in place, so its Total must track the item and discount
        /// totals after every change.
        /// </summary>
        private readonly Payment _payment;
        private Maybe<Referral> _referral;
        /// <summary>
        /// Its meaning depends on _discountType: a fraction from 0 to 1 for Percent, a money amount
        /// for Absolute.
        /// </summary>
        private decimal _discount;
        private DiscountType _discountType = DiscountType.Percent;

        /// <summary>
        /// Starts an empty sale with an all-zero payment, which matches the zero total of no items,
        /// so no validation is needed.
        /// </summary>
        public Sale(Guid id, Guid departmentServerId, Guid userServerId)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("id");
            }
            Id = id;
            DepartmentServerId = departmentServerId;
            UserServerId = userServerId;
            _items = new List<SaleItem>();
            // The argument order, as GetSaleWithMergedDiscountItems shows, is cash, cashless,
            // bonus, other.
            _payment = new Payment(0, 0, 0, 0, OtherPaymentType.Regular, null);
        }

        /// <summary>
        /// Rebuilds a sale from stored parts; the final ValidatePayment makes the given payment and
        /// items agree or throws.
        /// </summary>
        public Sale(Guid id, Guid departmentServerId, Guid userServerId, decimal discount = decimal.Zero,
            DiscountType discountType = DiscountType.Percent, IEnumerable<SaleItem> items = null, Payment payment = null,
            Referral referral = null, DateTime? sellTimeUtc = null, bool isDeferred = false, DateTime? deferTimeUtc = null, string customerEmailOrPhone = null,
            string comment = null, string evotorReceiptUuid = null)
        {
            Id = id;
            DepartmentServerId = departmentServerId;
            UserServerId = userServerId;
            CustomerEmailOrPhone = customerEmailOrPhone;
            Comment = comment;
            EvotorReceiptUuid = evotorReceiptUuid;
            _items = items != null ? items.ToList() : new List<SaleItem>();
            _referral = referral;
            _discountType = discountType;
            // Assigned directly, not through SetDiscount, so the payment is not shifted; a passed
            // payment must already include the discount.
            _discount = discount;
            // Without a payment the whole discounted total goes to the cash part.
            _payment = payment ?? new Payment(GetTotalPayment(), 0, 0, 0, OtherPaymentType.Regular, null);
            // A sell time alone marks the sale completed, which locks items and tenders.
            if (sellTimeUtc.HasValue)
            {
                SellTimeUTC = sellTimeUtc.Value;
                IsCompleted = true;
            }

            IsDeferred = isDeferred;
			if (isDeferred)
			{
                DeferTimeUTC = deferTimeUtc;
			}

            ValidatePayment();
        }

        public Guid Id { get; }

        /// <summary>
        /// Expresses the discount as a fraction of the undiscounted net sum: an absolute 20 on
        /// items netting 200 gives 0.1; an empty sale gives 0 instead of dividing by zero.
        /// </summary>
        public decimal PercentDiscount
        {
            get
            {
                var summ = GetTotalPayment(Items, 0, DiscountType.Absolute);
                switch (DiscountType)
                {
                    case DiscountType.Absolute:
                        return summ == 0 ? 0 : Discount / summ;
                    case DiscountType.Percent:
                        return Discount;
                    default:
                        throw new ArgumentOutOfRangeException("unknown DiscountType");
                }
            }
        }

        /// <summary>
        /// Adds the bonus part of the payment to the money discount, so 20 off plus 10 bonus on 200
        /// gives 0.15.
        /// </summary>
        public decimal PercentDiscountAndBonuses
        {
            get
            {
                var summ = GetTotalPayment(Items, 0, DiscountType.Absolute);
                return summ == 0 ? 0 : (AbsoluteDiscount + Payment.Bonus) / summ;
            }
        }

        /// <summary>
        /// For a percent discount, the money amount is the undiscounted sum minus the sum of
        /// rounded per-item prices, so it equals the total actually taken off.
        /// </summary>
        public decimal AbsoluteDiscount
        {
            get
            {
                switch (DiscountType)
                {
                    case DiscountType.Absolute:
                        return Discount;
                    case DiscountType.Percent:
                        // Example: one item netting 250 at 0.1 gives 250 - 225 = 25.
                        return GetTotalPayment(Items, 0, DiscountType.Percent) - GetTotalPayment(Items, Discount, DiscountType.Percent);
                    default:
                        throw new ArgumentOutOfRangeException("unknowm DiscountType in absolute");
                }
            }
        }

        public decimal Discount
        {
            get { return _discount; }
            set
            {
                SetDiscount(value, DiscountType);
            }
        }

        /// <summary>
        /// Takes the old discount back out of the payment, applies the new one, and stores it;
        /// out-of-range values throw before anything changes.
        /// </summary>
        public void SetDiscount(decimal discount, DiscountType discountType)
        {
            try
            {
                switch (discountType)
                {
                    case DiscountType.Absolute:
                        if (discount < 0 || discount > GetTotalPayment(Items, 0, DiscountType.Absolute))
                            throw new ArgumentOutOfRangeException("discount");
                        // An unchanged value returns early, but the finally block still runs and
                        // revalidates.
                        if (_discount == discount && _discountType == discountType)
                            return;
                        // RemoveDiscount reads the old _discount and _discountType, so it must run
                        // before either field is overwritten.
                        if (_discount > 0)
                            RemoveDiscount();
                        if (discount > 0)
                            _payment.SubtractSumm(discount);
                        _discount = discount;
                        return;

                    case DiscountType.Percent:
                        if (discount < 0 || discount > 1)
                            throw new ArgumentOutOfRangeException("discount");
                        if (_discount == discount && _discountType == discountType)
                            return;
                        if (_discount > 0)
                            RemoveDiscount();
                        if (discount > 0)
                            _payment.SubtractSumm(GetTotalPayment(Items, 0, DiscountType.Percent) - GetTotalPayment(Items, discount, DiscountType.Percent));
                        _discount = discount;
                        return;
                    default:
                        throw new ArgumentOutOfRangeException("unknowm DiscountType");
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // A refused value or type leaves the old type, so the old discount keeps its
                // meaning.
                discountType = _discountType;
                throw;
            }
            finally
            {
                // Runs on success, early return and error alike, so the stored type always matches
                // _discount when validation runs.
                _discountType = discountType;
                ValidatePayment();
            }
        }

        /// <summary>
        /// Adds back to the payment exactly what SetDiscount took off for the current discount and
        /// type.
        /// </summary>
        private void RemoveDiscount()
        {
            switch (DiscountType)
            {
                case DiscountType.Absolute:
                    _payment.AddSumm(_discount);
                    return;
                case DiscountType.Percent:
                    _payment.AddSumm(GetTotalPayment(Items, 0, DiscountType.Percent) - GetTotalPayment(Items, _discount, DiscountType.Percent));
                    return;
                default:
                    throw new ArgumentOutOfRangeException("unknown DiscountType");
            }
        }

        /// <summary>
        /// Converts the current value before changing the type, then applies it through SetDiscount
        /// so the payment follows.
        /// </summary>
        public DiscountType DiscountType
        {
            get { return _discountType; }
            set
            {
                if (_discountType == value)
                    return;

                decimal newDiscount;
                switch (value)
                {
                    case DiscountType.Absolute:
                        // Example: a fraction of 0.15 becomes 15 money units, but if the rounded
                        // 15 exceeds an item net sum of 12, the discount becomes 12.
                        if (ValuesConverter.RoundPrice(Discount * 100) > GetTotalPayment(Items, 0, DiscountType.Absolute))
                            newDiscount = GetTotalPayment(Items, 0, DiscountType.Absolute);
                        else newDiscount = Discount * 100;
                        break;
                    case DiscountType.Percent:
                        // Example: an absolute 30 becomes 0.3, and anything above 100 becomes 1,
                        // the largest fraction SetDiscount accepts.
                        if (Discount > 100) newDiscount = 1;
                        else newDiscount = Discount / 100;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value", value, null);
                }

                SetDiscount(newDiscount, value);
            }
        }

        /// <summary>
        /// Setting a referral applies its card's internal discount as a percent and caps the bonus
        /// part at the card balance; clearing it drops the discount and the bonus part.
        /// </summary>
        public Maybe<Referral> Referral
        {
            get { return _referral; }
            set
            {
                if (_referral == value)
                    return;

                if (value.HasNoValue)
                {
                    // Goes through the Discount setter, so the zero keeps whatever discount type
                    // is current.
                    Discount = 0;
                    _payment.DistributeByBonus(0);
                }
                else
                {
                    SetDiscount(value.Value.CardStrategy.InternalDiscount, DiscountType.Percent);
                    // A bonus already set for another card may exceed this card's balance, so it
                    // is cut down to the balance.
                    if (_payment.Bonus > value.Value.Card.Balance)
                        _payment.DistributeByBonus(value.Value.Card.Balance);
                }

                _referral = value;
            }
        }

        public Guid DepartmentServerId { get; }

        public Guid UserServerId { get; }

        public DateTime? DeferTimeUTC { get; set; }

        public DateTime? SellTimeUTC { get; private set; }

        public IReadOnlyPayment Payment => _payment;

        public bool IsDeferred { get; set; }

        public bool IsCompleted { get; private set; }

        public string CustomerEmailOrPhone { get; set; }

        public string SendingError { get; set; }

        public string Comment { get; set; }

        public string EvotorReceiptUuid { get; set; }

        /// <summary>
        /// New items go to the front of the list. The payment grows by the item price after the
        /// current percent discount. An absolute discount is taken once from the total, so then
        /// the payment grows by the whole net price.
        /// </summary>
        public void AddItem(SaleItem saleItem)
        {
            if (saleItem == null)
            {
                throw new ArgumentNullException("saleItem");
            }
            if (IsCompleted)
            {
                throw new InvalidOperationException();
            }
            _items.Insert(0, saleItem);
            _payment.AddSumm(GetFinalItemPrice(saleItem));
            ValidatePayment();
        }

        /// <summary>
        /// An unknown id is ignored silently, but an empty id throws.
        /// </summary>
        public void RemoveItem(Guid saleItemId)
        {
            if (saleItemId == Guid.Empty)
            {
                throw new ArgumentException("saleItemId");
            }
            if (IsCompleted)
            {
                throw new InvalidOperationException();
            }

            var si = _items.Find(item => item.Id == saleItemId);
            if (si == null)
            {
                return;
            }
            _items.Remove(si);
            // Subtracts the same amount AddItem would have added for this item under the current
            // discount.
            _payment.SubtractSumm(GetFinalItemPrice(si));
            ValidatePayment();
        }

        /// <summary>
        /// Moves the replaced item to the front and, instead of pricing the old and new item,
        /// shifts the payment by the difference of whole totals; an unknown id is ignored.
        /// </summary>
        public void UpdateItem(SaleItem saleItem)
        {
            if (saleItem == null)
            {
                throw new ArgumentNullException("saleItem");
            }
            if (IsCompleted)
            {
                throw new InvalidOperationException();
            }

            var index = _items.FindIndex(t => t.Id == saleItem.Id);
            if (index < 0)
            {
                return;
            }
            _items.RemoveAt(index);
            _items.Insert(0, saleItem);
            // Example: payment total 300 and new total 320 give dif = 20, so 20 is added; 290
            // would subtract 10.
            var oldPayment = _payment.Total;
            var newPayment = GetTotalPayment();
            var dif = newPayment - oldPayment;
            if (dif > 0)
                _payment.AddSumm(dif);
            else if (dif < 0)
                _payment.SubtractSumm(-dif);
            ValidatePayment();
        }

        /// <summary>
        /// Сумма оплаты -- то, что необходимо выбить и внести по чеку в кассу.
        /// </summary>
        private decimal GetTotalPayment()
        {
            return GetTotalPayment(_items, Discount, DiscountType);
        }

        /// <summary>
        /// Absolute: net sum minus the amount, e.g. 200 - 20 = 180. Percent: each item is
        /// discounted and rounded separately, so the total equals the sum of line prices.
        /// </summary>
        private static decimal GetTotalPayment(IReadOnlyList<SaleItem> items, decimal discount, DiscountType discountType)
        {
            switch (discountType)
            {
                case DiscountType.Absolute:
                    return items.Sum(t => t.NetPrice) - discount;
                case DiscountType.Percent:
                    return items.Sum(t => GetFinalItemPrice(t, discount));
                default:
                    throw new ArgumentOutOfRangeException("discountType", discountType, null);
            }
        }

        private decimal GetFinalItemPrice(SaleItem saleItem)
        {
            // Under an absolute discount the amount is taken once from the total, so single items
            // are priced at full net.
            return DiscountType == DiscountType.Absolute ? saleItem.NetPrice : GetFinalItemPrice(saleItem, PercentDiscount);
        }

        /// <summary>
        /// Example: net 250 at 0.1 gives 250 - RoundPrice(25) = 225.
        /// </summary>
        private static decimal GetFinalItemPrice(SaleItem saleItem, decimal percentDiscount)
        {
            return saleItem.NetPrice - ValuesConverter.RoundPrice(saleItem.NetPrice * percentDiscount);
        }

        public IReadOnlyList<SaleItem> Items => _items;

        /// <summary>
        /// Copies each item with one absolute discount that holds its own discount plus its share
        /// of the sale discount, optionally counting bonuses as discount, and then shifts cents
        /// until the line sum equals the payment total.
        /// </summary>
        public IReadOnlyList<SaleItem> GetMergedDiscountItems(bool bonusesAsDiscount)
        {
            var result = Items.Select(t =>
            new SaleItem(
                t.Id,
                t.ServerProductId,
                t.Title,
                t.SellPricePerUnit,
                t.InitialPricePerUnit,
                DiscountType.Absolute,
                SaleItemDiscount(t),
                t.Amount,
                t.UnitTitle,
                t.BaseToUnitRatio,
                t.Components,
                t.Barcodes,
                t.Article,
                t.IsPriceSetManually,
                t.IsMarked,
                t.IsExcisable,
                t.MarkingCode)).ToList();
            // Per-item rounding can leave the copied lines a few cents off the payment total; that
            // gap is totalPaymentDelta.
            var summ = result.Sum(t => t.NetPrice);
            var totalSumm = Payment.Total - (bonusesAsDiscount ? Payment.Bonus : 0);
            var totalPaymentDelta = totalSumm - summ;
            // Runs once per cent of the gap: a gap of -0.03 takes three steps.
            for (int i = 0; i < Math.Abs(totalPaymentDelta) * 100; i++)
            {
                // Picks the first, newest, item that can move one cent without its net price or
                // discount going below zero; if none can, the method throws.
                var index = result.FindIndex(
                    position => position.NetPrice + Math.Sign(totalPaymentDelta) * 0.01m >= 0 && position.Discount - Math.Sign(totalPaymentDelta) * 0.01m >= 0);
                if (index < 0)
                {
                    throw new InvalidOperationException();
                }
                result[index].SetDiscount(DiscountType.Absolute, result[index].Discount - Math.Sign(totalPaymentDelta) * 0.01m);
            }

            // Any gap left after the cent steps throws rather than returning lines that do not add
            // up.
            if (result.Sum(t => t.NetPrice) != totalSumm)
            {
                throw new InvalidOperationException();
            }

            return result;

            // Returns the item's own gross-minus-net discount plus its rounded share of the sale
            // discount at the chosen fraction.
            decimal SaleItemDiscount(SaleItem saleItem)
            {
                var discount = Discount >= 0 ? GetFinalItemPrice(saleItem, 0) - GetFinalItemPrice(saleItem, bonusesAsDiscount ? PercentDiscountAndBonuses : PercentDiscount) : 0;
                return saleItem.GrossPrice - saleItem.NetPrice + discount;
            }
        }

        /// <summary>
        /// Builds a new sale with no sale-wide discount whose items carry all discounts; its
        /// constructor validates the merged items against the payment.
        /// </summary>
        public Sale GetSaleWithMergedDiscountItems(bool bonusesAsDiscount)
        {
            // Without bonusesAsDiscount the new sale gets this same Payment instance, so payment
            // changes on either sale show on both.
            var payment = bonusesAsDiscount
                ? new Payment(_payment.Cash, _payment.Cashless, 0, _payment.Other, _payment.OtherPaymentType,
                    _payment.TransactionInfo)
                : _payment;
            return new Sale(Id, DepartmentServerId, UserServerId, 0, DiscountType.Absolute, GetMergedDiscountItems(bonusesAsDiscount),
                payment, Referral.ValueOr(null), SellTimeUTC, IsDeferred, DeferTimeUTC, CustomerEmailOrPhone);
        }

        public void SetCashPayment(decimal cashPayment)
        {
            if (IsCompleted)
            {
                throw new InvalidOperationException();
            }
            _payment.DistributeByCash(cashPayment);
            ValidatePayment();
        }

        public void SetCashlessPayment(decimal cashlessPayment)
        {
            if (IsCompleted)
            {
                throw new InvalidOperationException();
            }
            // Cashless and other parts are limited to 0 through the payment total.
            if (cashlessPayment < 0 || cashlessPayment > _payment.Total)
            {
                throw new ArgumentOutOfRangeException("cashlessPayment");
            }
            _payment.DistributeByCashless(cashlessPayment);
            ValidatePayment();
        }

        public void SetOtherPayment(decimal otherPayment, OtherPaymentType type)
        {
            if (IsCompleted)
            {
                throw new InvalidOperationException();
            }
            if (otherPayment < 0 || otherPayment > _payment.Total)
            {
                throw new ArgumentOutOfRangeException("otherPayment");
            }
            _payment.DistributeByOther(otherPayment, type);
            ValidatePayment();
        }

        /// <summary>
        /// Needs a referral, and the bonus may exceed neither the payment total nor the card
        /// balance.
        /// </summary>
        public void SetBonusPayment(decimal bonusPayment)
        {
            if (IsCompleted)
            {
                throw new InvalidOperationException();
            }
            if (Referral.HasNoValue)
            {
                throw new InvalidOperationException();
            }
            if (bonusPayment < 0 || bonusPayment > _payment.Total || bonusPayment > Referral.Value.Card.Balance)
            {
                throw new ArgumentOutOfRangeException("bonusPayment");
            }
            _payment.DistributeByBonus(bonusPayment);
            ValidatePayment();
        }

        /// <summary>
        /// Not blocked on completed sales and not followed by validation.
        /// </summary>
        public void SetTransactionInfo(TransactionInfo transactionInfo)
        {
            if (transactionInfo == null)
            {
                throw new ArgumentNullException("transactionInfo");
            }
            _payment.TransactionInfo = transactionInfo;
        }

        /// <summary>
        /// Needs at least one item and a sale not yet completed, and it clears the deferred flag.
        /// </summary>
        public void CompleteSale(DateTime sellDateTimeUtc)
        {
            if (IsCompleted || Items.Count == 0)
            {
                throw new InvalidOperationException();
            }
            SellTimeUTC = sellDateTimeUtc;
            IsCompleted = true;
            IsDeferred = false;
            ValidatePayment();
        }

        /// <summary>
        /// Unlike CompleteSale it has no checks and no validation, so it also completes empty or
        /// already completed sales.
        /// </summary>
        public void RestoreCompleteSale(DateTime sellDateTimeUtc)
        {
            SellTimeUTC = sellDateTimeUtc;
            IsCompleted = true;
            IsDeferred = false;
        }

        /// <summary>
        /// The 0.00001 tolerance only absorbs tiny decimal differences; a one-cent mismatch still
        /// throws.
        /// </summary>
        private void ValidatePayment()
        {
            var totalPayment = GetTotalPayment();
            if (Math.Abs(totalPayment - Payment.Total) > 0.00001m)
            {
                throw new PaymentValidationException(Id, $"Wrong payment in sale: {totalPayment} != {Payment.Total}");
            }
        }

        /// <summary>
        /// Applies the same ranges as SetDiscount for the current type without changing anything.
        /// </summary>
        public bool IsValidDiscount(decimal discount)
        {
            switch (DiscountType)
            {
                case DiscountType.Absolute:
                    return discount >= 0 && discount <= GetTotalPayment(Items, 0, DiscountType.Absolute);
                case DiscountType.Percent:
                    return discount >= 0 && discount <= 1;
                default:
                    throw new ArgumentOutOfRangeException("unknowm DiscountType");
            }
        }

        /// <summary>
        /// Adds the base units already sold as this product to the amount tied up in composites:
        /// nothing for services, a component-based count for composites, and for other products the
        /// amount used inside composite items.
        /// </summary>
        public decimal GetAlreadyInSaleAmount(Guid serverProductId, ProductType productType, List<SaleItemComponent> components, bool componentsWasSelected)
        {
            return (componentsWasSelected
                    ? 0
                    : Items
                        .Where(t => t.ServerProductId == serverProductId)
                        .Sum(t => t.BaseToUnitRatio * t.Amount))
                + (productType == ProductType.Service
                    ? 0 : productType == ProductType.Composite ? componentsWasSelected ? AvailableAmountForSelectedComponents(components, Guid.Empty)
                        : AvailableAmountForComposite(serverProductId, components) : ItemAmountInComposites(serverProductId));
        }

        /// <summary>
        /// Same as GetAlreadyInSaleAmount but leaves out the item being edited from the direct sum
        /// and from the selected-components count.
        /// </summary>
        public decimal GetAlreadyInSaleAmountForEditing(Guid serverProductId, ProductType productType,
            List<SaleItemComponent> components, bool componentsWasSelected, Guid itemId)
        {
            return (componentsWasSelected
                ? 0
                : Items
                      .Where(t => t.ServerProductId == serverProductId && t.Id != itemId)
                      .Sum(t => t.BaseToUnitRatio * t.Amount))
                  + (productType == ProductType.Service
                      ? 0
                      : productType == ProductType.Composite
                          ? componentsWasSelected
                              ? AvailableAmountForSelectedComponents(components, itemId)
                              : AvailableAmountForComposite(serverProductId, components)
                          : ItemAmountInComposites(serverProductId));
        }
        
        /// <summary>
        /// Example: an item with Amount 2 and ratio 1 holding this product as a component with
        /// Amount 3 and ratio 1 counts 6.
        /// </summary>
        private decimal ItemAmountInComposites(Guid serverProductId)
        {
            return Items
                .Sum(t => t.Components
                    .Where(x => x.ProductId == serverProductId)
                    .Sum(q => q.Amount * q.BaseToUnitRatio * t.Amount * t.BaseToUnitRatio));
        }

        /// <summary>
        /// Returns 0 for a null list; a non-null empty list leaves quantities empty, and Max then
        /// throws InvalidOperationException.
        /// </summary>
        private decimal AvailableAmountForComposite(Guid compositeProductId, List<SaleItemComponent> components)
        {
            if (components == null)
            {
                return 0;
            }

            var quantities = new List<decimal>();
            var allComponents = new Dictionary<Guid, decimal>();
            // Repeated component products are merged by summing their amounts per composite.
            foreach (var component in components)
            {
                if (allComponents.TryGetValue(component.ProductId, out decimal oldAmount))
                {
                    allComponents[component.ProductId] += component.Amount;
                }
                else
                {
                    allComponents[component.ProductId] = component.Amount;
                }
            }
            // Example: a component needed 2 per composite, with 5 used by other products' items
            // and 3 sold alone, gives floor(2.5) + floor(1.5) = 3; the method returns the largest
            // such count over all components.
            foreach (var component in allComponents)
            {
                //Уже выбранные
                var saleComponentAmount = Math.Floor(GetOtherSaleComponentsAmount(compositeProductId, component.Key) / component.Value);
                //Продается по отдельности
                var saleItemAmount = Math.Floor(GetOtherSaleItemsAmountForComponent(component.Key) / component.Value);
                quantities.Add(saleComponentAmount + saleItemAmount);
            }
            return quantities.Max();
        }

        /// <summary>
        /// Works like AvailableAmountForComposite, but counts component use across all items except
        /// the one being edited.
        /// </summary>
        private decimal AvailableAmountForSelectedComponents(List<SaleItemComponent> components, Guid editableItemId)
        {
            if (components == null)
            {
                return 0;
            }

            var quantities = new List<decimal>();
            var allComponents = new Dictionary<Guid, decimal>();
            foreach (var component in components)
            {
                if (allComponents.TryGetValue(component.ProductId, out decimal oldAmount))
                {
                    allComponents[component.ProductId] += component.Amount;
                }
                else
                {
                    allComponents[component.ProductId] = component.Amount;
                }
            }
            foreach (var component in allComponents)
            {
                var saleComponentAmount = Math.Floor(GetAllSaleComponentsAmount(component.Key, editableItemId) / component.Value);
                //Продается по отдельности
                var saleItemAmount = Math.Floor(GetOtherSaleItemsAmountForComponent(component.Key) / component.Value);
                quantities.Add(saleComponentAmount + saleItemAmount);
            }
            return quantities.Max();
        }

        /// <summary>
        /// Sums each matching component's amount times ratio, scaled by its item's amount times
        /// ratio, skipping editableItemId; Guid.Empty skips nothing unless an item has that id.
        /// </summary>
        private decimal GetAllSaleComponentsAmount(Guid componentId, Guid editableItemId)
        {
            return Items
                .Where(t => t.Id != editableItemId).Sum(t => t.Components
                    .Where(x => x.ProductId == componentId)
                    .Sum(q => q.Amount * q.BaseToUnitRatio * t.Amount * t.BaseToUnitRatio));
        }

        /// <summary>
        /// Same product of amounts as GetAllSaleComponentsAmount, but skips every item of the
        /// composite itself instead of one item id.
        /// </summary>
        private decimal GetOtherSaleComponentsAmount(Guid serverProductId, Guid componentId)
        {
            return Items
                .Where(t => t.ServerProductId != serverProductId)
                .Aggregate((decimal)0, (sum, item) => 
                    sum + item.Amount * item.BaseToUnitRatio
                    * item.Components.Where(x => x.ProductId == componentId).Aggregate((decimal)0,
                        (componentsSum, component) => componentsSum + component.Amount * component.BaseToUnitRatio));
        }

        /// <summary>
        /// Counts the component only where it is sold as a plain item with no components of its
        /// own.
        /// </summary>
        private decimal GetOtherSaleItemsAmountForComponent(Guid componentId)
        {
            return Items
                .Where(t => t.ServerProductId == componentId && (t.Components == null || !t.Components.Any()))
                .Sum(t => t.Amount * t.BaseToUnitRatio);
        }
    }
}
