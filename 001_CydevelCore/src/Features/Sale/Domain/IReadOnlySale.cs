/*
 * Read-only view of a sale, covering its department, user, items, payment, deferral and completion
 * state, and optional referral. Discount is paired with a DiscountType and is also exposed as
 * PercentDiscount and AbsoluteDiscount. IsValidDiscount checks a proposed value. The receipt UUID,
 * SendingError and Comment remain settable.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Sale.Domain
{
    public interface IReadOnlySale
    {
        Guid DepartmentServerId { get; }
        Guid Id { get; }
        bool IsDeferred { get; }
        bool IsCompleted { get; }
        IReadOnlyList<SaleItem> Items { get; }
        /// <summary>
        /// bonusesAsDiscount is also the parameter of GetSaleWithMergedDiscountItems, which returns
        /// a whole Sale instead of a list.
        /// </summary>
        IReadOnlyList<SaleItem> GetMergedDiscountItems(bool bonusesAsDiscount);
        IReadOnlyPayment Payment { get; }
        DateTime? DeferTimeUTC { get; }
        DateTime? SellTimeUTC { get; }
        Guid UserServerId { get; }
        Maybe<Referral> Referral { get; }
        string CustomerEmailOrPhone { get; }
        string EvotorReceiptUuid { get; set; }
        decimal Discount { get; }
        DiscountType DiscountType { get; }
        decimal PercentDiscount { get; }
        decimal AbsoluteDiscount { get; }
        bool IsValidDiscount(decimal discount);
        Sale GetSaleWithMergedDiscountItems(bool bonusesAsDiscount);
        string SendingError { get; set; }
        string Comment { get; set; }

        decimal GetAlreadyInSaleAmount(Guid serverProductId, Api.Cydevel.Data.ProductType productType,
            List<Api.Cydevel.Data.SaleItemComponent> components, bool componentsWasSelected);

        /// <summary>
        /// Takes the same inputs as GetAlreadyInSaleAmount plus the itemId of one sale item.
        /// </summary>
        decimal GetAlreadyInSaleAmountForEditing(Guid serverProductId, Api.Cydevel.Data.ProductType productType,
            List<Api.Cydevel.Data.SaleItemComponent> components, bool componentsWasSelected, Guid itemId);
    }
}
