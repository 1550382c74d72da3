namespace Cydevel.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Api.Cydevel.Data;
    using Database.AccountDatabase.Entities.Logic;
    using Features.Infrastructure;
    using Features.Sale.Domain;
    using Helpers;
    using Domain = Features.Sale.Domain;
    using SaleItem = Database.AccountDatabase.Entities.SaleItem;

    public static class EntityConverter
    {
        /// <summary>
        /// One instance is shared by every method here that fills GrossPrice or NetPrice, including
        /// the entity overload of CalculateApiDiscount.
        /// </summary>
        private static readonly SaleItemCalculator _saleItemCalculator = new SaleItemCalculator();
        /// <summary>
        /// Builds a refund request for one sold item, turning its stored discount into an absolute
        /// amount. The three refund values are copied as given and not checked against the item's
        /// price.
        /// </summary>
        public static Returns GetReturnRequest(
            Guid saleId,
            SaleItem item,
            decimal returnedCash, 
            decimal returnedCashless,
            decimal returnedBonus)
        {
            // Any non-Absolute type takes the multiplying branch; e.g. Discount 0.1, Amount 2,
            // SellPricePerUnit 50 gives 0.1 * 2 * 50 = 10.
            var absoluteDiscount = item.DiscountType == Database.AccountDatabase.Entities.DiscountType.Absolute
                ? item.Discount
                : (item.Discount * item.Amount) * item.SellPricePerUnit;

            return new Returns
            {
                SaleId = saleId,
                Amount = item.Amount,
                ProductId = item.ProductServerId,
                Discount = absoluteDiscount,
                Refund = new Helpers.Payment
                {
                    Cash = returnedCash,
                    Cashless = returnedCashless,
                    Bonus = returnedBonus
                }
            };
        }

        /// <summary>
        /// Suppliers count as equal when their Ids match, whatever their other fields hold. Either
        /// side being null throws, so this cannot be used as a null test.
        /// </summary>
        public static bool IsEqualsTo(this Supplier a, Supplier b)
        {
            if (a == null)
            {
                throw new ArgumentNullException(nameof(a));
            }

            if (b == null)
            {
                throw new ArgumentNullException(nameof(b));
            }

            return a.Id == b.Id;
        }

        /// <summary>
        /// The header discount is fixed at zero and Absolute, and the result has no referral and is
        /// not deferred. TransactionInfo is created only for a non-empty transaction number, with a
        /// null ref. Items are passed as an unevaluated Select over the statistic items. Comment
        /// and receipt uuid are not passed.
        /// </summary>
        public static Domain.Sale ToDomain(this StatisticSale statisticSale)
        {
            if (statisticSale == null)
            {
                throw new ArgumentNullException(nameof(statisticSale));
            }

            return new Domain.Sale(
                id: statisticSale.Id,
                departmentServerId: statisticSale.OutletId,
                userServerId: statisticSale.SellerId,
                discount: decimal.Zero,
                discountType: Domain.DiscountType.Absolute,
                items: statisticSale.Items.Select(ToDomain),
                payment: new Domain.Payment(
                    cash: statisticSale.PaymentCash,
                    cashless: statisticSale.PaymentCashless,
                    bonus: statisticSale.PaymentBonus,
                    other: statisticSale.PaymentOther,
                    otherPaymentType: statisticSale.PaymentOtherPaymentType,
                    transactionInfo: !string.IsNullOrEmpty(statisticSale.PaymentTransactionNumber)
                        ? new TransactionInfo(
                            transactionNumber: statisticSale.PaymentTransactionNumber,
                            transactionRef: null)
                        : null),
                referral: null,
                sellTimeUtc: statisticSale.SoldOn,
                isDeferred: false,
                deferTimeUtc: null,
                customerEmailOrPhone: statisticSale.CustomerEmailOrPhone);
        }

        /// <summary>
        /// Each call makes a fresh Guid, so converting the same statistic item twice gives two
        /// different ids. The initial price is set equal to the sell price, and the discount is
        /// always treated as Absolute. Each barcode string is wrapped in its own ProductBarcode.
        /// </summary>
        public static Domain.SaleItem ToDomain(this StatisticItem statisticItem)
        {
            if (statisticItem == null)
            {
                throw new ArgumentNullException(nameof(statisticItem));
            }

            return new Domain.SaleItem(
                id: Guid.NewGuid(),
                serverProductId: statisticItem.ProductId,
                title: statisticItem.Title,
                sellPricePerUnit: statisticItem.PricePerUnit,
                initialPricePerUnit: statisticItem.PricePerUnit,
                discountType: Domain.DiscountType.Absolute,
                discount: statisticItem.Discount,
                amount: statisticItem.Amount,
                unitTitle: statisticItem.UnitTitle,
                baseToUnitRatio: statisticItem.BaseToUnitRatio,
                components: statisticItem.Components,
                barcodes: statisticItem.Barcodes.Select(t => new ProductBarcode {Value = t}).ToArray(),
                article: statisticItem.Article,
                isPriceSetManually: statisticItem.IsPriceSetManually,
                isMarked: statisticItem.IsMarked,
                isExcisable: statisticItem.IsExcisable,
                markingCode: statisticItem.MarkingCode);
        }

        /// <summary>
        /// Reverses ToEntity for a stored sale. Fields whose meaning depends on a flag are read
        /// only when that flag is set, so default values written for unset times never show up as
        /// real times.
        /// </summary>
        public static Domain.Sale ToDomain(this Database.AccountDatabase.Entities.Sale saleEntity)
        {
            if (saleEntity == null)
            {
                throw new ArgumentNullException(nameof(saleEntity));
            }

            var id = saleEntity.Id;
            var departmentServerId = saleEntity.DepartmentServerId;
            var userServerId = saleEntity.UserServerId;
            var discount = saleEntity.Discount;
            // The cast keeps the numeric value, so the entity and domain DiscountType enums must
            // keep matching member values.
            var discountType = (Domain.DiscountType) saleEntity.DiscountType;
            var items = saleEntity.Items.Select(ToDomain);
            // Transaction info is restored only for a completed sale with a non-empty number. A
            // pending sale gets null even if a number is stored.
            var payment = new Domain.Payment(
                cash: saleEntity.CashPayment,
                cashless: saleEntity.CashlessPayment,
                bonus: saleEntity.BonusPayment,
                other: saleEntity.OtherPayment,
                otherPaymentType: saleEntity.OtherPaymentType.ToDomain(),
                transactionInfo: saleEntity.IsCompleted && !string.IsNullOrEmpty(saleEntity.TransactionNumber)
                    ? new TransactionInfo(saleEntity.TransactionNumber, saleEntity.TransactionRef)
                    : null);
            var referral = saleEntity.Referral;
            // An uncompleted sale gets a null sell time, whatever SellTimeUtc holds.
            var sellTimeUtc = saleEntity.IsCompleted 
                ?  new DateTime?(saleEntity.SellTimeUtc)
                : default(DateTime?);
            var isDeferred = saleEntity.IsDeferred;
            // Same rule for deferral: DeferTimeUtc is used only when IsDeferred is set.
            var deferTimeUtc = saleEntity.IsDeferred ? new DateTime?(saleEntity.DeferTimeUtc) : default(DateTime?);
            var customerEmailOrPhone = saleEntity.CustomerEmailOrPhone;
            var comment = saleEntity.Comment;
            var evotorUuid = saleEntity.EvotorReceiptUuid;
            // The arguments are positional, so their order must follow the Domain.Sale
            // constructor's parameter list.
            return new Domain.Sale(id, departmentServerId, userServerId, discount, discountType, items, payment, referral, sellTimeUtc, isDeferred, deferTimeUtc, customerEmailOrPhone, comment, evotorUuid);
        }

        /// <summary>
        /// Keeps the stored item id, unlike the statistic overload. A null Barcodes value becomes
        /// an empty array. The discount type is cast by numeric value, as in the sale overload.
        /// </summary>
        public static Domain.SaleItem ToDomain(this SaleItem saleItemEntity)
        {
            if (saleItemEntity == null)
            {
                throw new ArgumentNullException(nameof(saleItemEntity));
            }

            return new Domain.SaleItem(
                id: saleItemEntity.Id,
                serverProductId: saleItemEntity.ProductServerId,
                title: saleItemEntity.Title,
                sellPricePerUnit: saleItemEntity.SellPricePerUnit,
                initialPricePerUnit: saleItemEntity.InitialPricePerUnit,
                discountType: (Domain.DiscountType)saleItemEntity.DiscountType,
                discount: saleItemEntity.Discount,
                amount: saleItemEntity.Amount,
                unitTitle: saleItemEntity.UnitTitle,
                baseToUnitRatio: saleItemEntity.BaseToUnitRatio,
                components: saleItemEntity.Components,
                barcodes: saleItemEntity.Barcodes ?? new ProductBarcode[] {},
                article: saleItemEntity.Article,
                isPriceSetManually: saleItemEntity.IsPriceSetManually,
                isMarked: saleItemEntity.IsMarked,
                isExcisable: saleItemEntity.IsExcisable,
                markingCode: saleItemEntity.MarkingCode);
        }

        public static Database.AccountDatabase.Entities.Sale ToEntity(this IReadOnlySale sale, bool withSaleItems = true)
        {
            if (sale == null)
            {
                throw new ArgumentNullException(nameof(sale));
            }

            return new Database.AccountDatabase.Entities.Sale
            {
                Id = sale.Id,
                CashPayment = sale.Payment.Cash,
                CashlessPayment = sale.Payment.Cashless,
                BonusPayment = sale.Payment.Bonus,
                OtherPayment = sale.Payment.Other,
                OtherPaymentType = sale.Payment.OtherPaymentType.ToEntity(),
                TransactionNumber = sale.Payment.TransactionInfo.HasValue
                    ? sale.Payment.TransactionInfo.Value.TransactionNumber
                    : null,
                TransactionRef = sale.Payment.TransactionInfo.HasValue
                    ? sale.Payment.TransactionInfo.Value.TransactionRef
                    : null,
                IsCompleted = sale.IsCompleted,
                SellTimeUtc = sale.SellTimeUTC ?? new DateTime(),
                Items = withSaleItems
                    ? sale.Items.Select(t => t.ToEntity(sale.Id)).ToList()
                    : new List<SaleItem>(),
                UserServerId = sale.UserServerId,
                DepartmentServerId = sale.DepartmentServerId,
                Discount = sale.Discount,
                DiscountType = (Database.AccountDatabase.Entities.DiscountType) sale.DiscountType,
                Referral = sale.Referral.ValueOr(null),
                CustomerEmailOrPhone = sale.CustomerEmailOrPhone,
                SendingError = sale.SendingError,
                IsDeferred = sale.IsDeferred,
                DeferTimeUtc = sale.DeferTimeUTC ?? new DateTime(),
                Comment = sale.Comment,
                EvotorReceiptUuid = sale.EvotorReceiptUuid
            };
        }
        /// <summary>
        /// The saleId parameter becomes the item's SaleId. NetPrice is copied from the domain item,
        /// but GrossPrice is recomputed from Amount and SellPricePerUnit by the shared calculator.
        /// </summary>
        public static SaleItem ToEntity(this Features.Sale.Domain.SaleItem saleItem, Guid saleId)
        {
            if (saleItem == null)
            {
                throw new ArgumentNullException(nameof(saleItem));
            }

            return new SaleItem
            {
                Id = saleItem.Id,
                Title = saleItem.Title,
                SaleId = saleId,
                DiscountType = (Database.AccountDatabase.Entities.DiscountType)saleItem.DiscountType,
                Amount = saleItem.Amount,
                Discount = saleItem.Discount,
                ProductServerId = saleItem.ServerProductId,
                SellPricePerUnit = saleItem.SellPricePerUnit,
                InitialPricePerUnit = saleItem.InitialPricePerUnit,
                NetPrice = saleItem.NetPrice,
                UnitTitle = saleItem.UnitTitle,
                BaseToUnitRatio = saleItem.BaseToUnitRatio,
                GrossPrice = _saleItemCalculator.GrossPrice(saleItem.Amount, saleItem.SellPricePerUnit),
                Components = saleItem.Components,
                Barcodes = saleItem.Barcodes,
                Article = saleItem.Article,
                IsMarked = saleItem.IsMarked,
                IsExcisable = saleItem.IsExcisable,
                MarkingCode = saleItem.MarkingCode,
                IsPriceSetManually = saleItem.IsPriceSetManually
            };
        }

        /// <summary>
        /// Maps each stored payment type to the domain member of the same name. Any value without a
        /// case, such as an undefined number cast to the enum, becomes Regular. A new member needs
        /// a case here and in ToEntity, or it turns into Regular.
        /// </summary>
        public static OtherPaymentType ToDomain(this Database.AccountDatabase.Entities.OtherPaymentType otherPaymentType)
        {
            switch (otherPaymentType)
            {
                case Database.AccountDatabase.Entities.OtherPaymentType.Regular:
                    return OtherPaymentType.Regular;
                case Database.AccountDatabase.Entities.OtherPaymentType.Advance:
                    return OtherPaymentType.Advance;
                case Database.AccountDatabase.Entities.OtherPaymentType.Credit:
                    return OtherPaymentType.Credit;
                case Database.AccountDatabase.Entities.OtherPaymentType.CardToCardTransfer:
                    return OtherPaymentType.CardToCardTransfer;
                case Database.AccountDatabase.Entities.OtherPaymentType.Other:
                    return OtherPaymentType.Other;
                case Database.AccountDatabase.Entities.OtherPaymentType.YandexEda:
                    return OtherPaymentType.YandexEda;
                case Database.AccountDatabase.Entities.OtherPaymentType.DeliveryClub:
                    return OtherPaymentType.DeliveryClub;
                case Database.AccountDatabase.Entities.OtherPaymentType.OkoloCheremushki:
                    return OtherPaymentType.OkoloCheremushki;
                case Database.AccountDatabase.Entities.OtherPaymentType.DD:
                    return OtherPaymentType.DD;
                case Database.AccountDatabase.Entities.OtherPaymentType.Foodport:
                    return OtherPaymentType.Foodport;
                case Database.AccountDatabase.Entities.OtherPaymentType.Megamarket:
                    return OtherPaymentType.Megamarket;
                default:
                    return OtherPaymentType.Regular;
            }
        }

        /// <summary>
        /// Mirror of the mapping above, with the same fallback to Regular for values without a
        /// case.
        /// </summary>
        public static Database.AccountDatabase.Entities.OtherPaymentType ToEntity(this OtherPaymentType otherPaymentType)
        {
            switch (otherPaymentType)
            {
                case OtherPaymentType.Regular:
                    return Database.AccountDatabase.Entities.OtherPaymentType.Regular;
                case OtherPaymentType.Advance:
                    return Database.AccountDatabase.Entities.OtherPaymentType.Advance;
                case OtherPaymentType.Credit:
                    return Database.AccountDatabase.Entities.OtherPaymentType.Credit;
                case OtherPaymentType.CardToCardTransfer:
                    return Database.AccountDatabase.Entities.OtherPaymentType.CardToCardTransfer;
                case OtherPaymentType.Other:
                    return Database.AccountDatabase.Entities.OtherPaymentType.Other;
                case OtherPaymentType.YandexEda:
                    return Database.AccountDatabase.Entities.OtherPaymentType.YandexEda;
                case OtherPaymentType.DeliveryClub:
                    return Database.AccountDatabase.Entities.OtherPaymentType.DeliveryClub;
                case OtherPaymentType.OkoloCheremushki:
                    return Database.AccountDatabase.Entities.OtherPaymentType.OkoloCheremushki;
                case OtherPaymentType.DD:
                    return Database.AccountDatabase.Entities.OtherPaymentType.DD;
                case OtherPaymentType.Foodport:
                    return Database.AccountDatabase.Entities.OtherPaymentType.Foodport;
                case OtherPaymentType.Megamarket:
                    return Database.AccountDatabase.Entities.OtherPaymentType.Megamarket;
                default:
                    return Database.AccountDatabase.Entities.OtherPaymentType.Regular;
            }
        }

        /// <summary>
        /// SellTimeUTC.Value throws InvalidOperationException when the sell time is null, so only
        /// sales with a sell time can be sent. OtherPaymentType is assigned as is, without the
        /// entity mapping. The transaction fields stay unset when there is no TransactionInfo.
        /// ReferralSessionId is null when there is no referral.
        /// </summary>
        public static Api.Cydevel.Data.Sale ToApiData(this Domain.Sale sale)
        {
            if (sale == null)
            {
                throw new ArgumentNullException(nameof(sale));
            }

            var apiPayment = new PaymentData
            {
                Cashless = sale.Payment.Cashless,
                Cash = sale.Payment.Cash,
                Bonus = sale.Payment.Bonus,
                Other = sale.Payment.Other,
                OtherPaymentType = sale.Payment.OtherPaymentType,
            };

            if (sale.Payment.TransactionInfo.HasValue)
            {
                apiPayment.TransactionNumber = sale.Payment.TransactionInfo.Value.TransactionNumber;
                apiPayment.TransactionRef = sale.Payment.TransactionInfo.Value.TransactionRef;
            }

            // Items come from GetMergedDiscountItems(false), not from Items directly. The Select
            // is deferred and runs when ToArray is called below.
            var items = sale.GetMergedDiscountItems(false).Select(t => t.ToApiData(sale));

            return new Api.Cydevel.Data.Sale
            {
                Id = sale.Id,
                OutletId = sale.DepartmentServerId,
                Payment = apiPayment,
                SoldOn = sale.SellTimeUTC.Value,
                ReferralSessionId = sale.Referral.HasValue ? sale.Referral.Value.Session.Id : null,
                SellerId = sale.UserServerId,
                Items = items.ToArray(),
                Comment = sale.Comment
            };
        }

        /// <summary>
        /// Discount takes the item's AbsoluteDiscount. Gross and net prices are recomputed by the
        /// calculator from amount, unit price and discount, not read from the item.
        /// </summary>
        public static Api.Cydevel.Data.Item ToApiData(this Domain.SaleItem saleItem, Domain.Sale sale)
        {
            if (saleItem == null)
            {
                throw new ArgumentNullException(nameof(saleItem));
            }

            return new Api.Cydevel.Data.Item
            {
                ProductId = saleItem.ServerProductId,
                Amount = saleItem.Amount,
                Discount = saleItem.AbsoluteDiscount,
                Price = saleItem.SellPricePerUnit,
                UnitTitle = saleItem.UnitTitle,
                BaseToUnitRatio = saleItem.BaseToUnitRatio,
                GrossPrice = _saleItemCalculator.GrossPrice(saleItem.Amount, saleItem.SellPricePerUnit),
                NetPrice = _saleItemCalculator.NetPrice(saleItem.DiscountType, saleItem.Discount,
                    saleItem.Amount, saleItem.SellPricePerUnit),
                Components = saleItem.Components,
                IsPriceSetManually = saleItem.IsPriceSetManually,
                IsMarked = saleItem.IsMarked,
                IsExcisable = saleItem.IsExcisable,
                MarkingCode = saleItem.MarkingCode
            };
        }
        /// <summary>
        /// Adds the item's own discount (gross minus net) to the item's share of a sale-level
        /// percentage, taken from its net price and rounded with RoundPrice. A null sale or a
        /// negative PercentDiscount adds nothing. For gross 100, net 90 and PercentDiscount 0.05,
        /// the share is 90 * 0.05 = 4.5 before rounding, so the result is 100 - 90 + 4.5.
        /// </summary>
        public static decimal CalculateApiDiscount(Domain.SaleItem saleItem, Domain.Sale sale)
        {
            var absoluteDiscount = sale != null && sale.PercentDiscount >= decimal.Zero
                ? ValuesConverter.RoundPrice(saleItem.NetPrice * sale.PercentDiscount)
                : decimal.Zero;
            return saleItem.GrossPrice - saleItem.NetPrice + absoluteDiscount;
        }

        /// <summary>
        /// Entity counterpart of the overload above. A NetPrice of zero counts as not stored, so
        /// the net price is recomputed from the discount type, discount, amount and unit price. The
        /// gross price is always recomputed. The sale-level share is added only when the sale's
        /// Discount is above zero, using GetPercentDiscount.
        /// </summary>
        public static decimal CalculateApiDiscount(SaleItem saleItem, Database.AccountDatabase.Entities.Sale sale)
        {
            var netPrice = saleItem.NetPrice != decimal.Zero
                ? saleItem.NetPrice
                : _saleItemCalculator.NetPrice((Domain.DiscountType)saleItem.DiscountType, saleItem.Discount, saleItem.Amount,
                    saleItem.SellPricePerUnit);
            var grossPrice =  _saleItemCalculator.GrossPrice(saleItem.Amount, saleItem.SellPricePerUnit);
            var absoluteDiscount = sale != null && sale.Discount > decimal.Zero
                ? ValuesConverter.RoundPrice(netPrice * (sale.GetPercentDiscount()))
                : decimal.Zero;
            return grossPrice - netPrice + absoluteDiscount;
        }
    }
}
