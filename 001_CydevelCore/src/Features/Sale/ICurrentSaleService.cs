/*
 * Declares the service that manages the sale being rung up. It holds one current Domain Sale that
 * cannot be deferred, a list of deferred sales as database entities, and the current sale items.
 * It raises SaleChanged and ItemAddedToSale. Most mutators take the Sale explicitly and return a
 * Task. They cover items, each payment type, the bonus card, transaction info and the discount.
 * RegisterSale registers a Sale object, while RestoreRegisterSale works from a sale id alone.
 */
using Cydevel.Core.Database.AccountDatabase.Entities;
using System;
using System.Threading.Tasks;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Api.Cydevel.Data;
using DiscountType = Cydevel.Core.Features.Sale.Domain.DiscountType;
using OtherPaymentType = Cydevel.Core.Features.Sale.Domain.OtherPaymentType;

namespace Cydevel.Core.Features.Sale
{
    public interface ICurrentSaleService
    {
        event EventHandler<SaleChangedArgs> SaleChanged;
        SaleItemCalculator SaleItemCalculator { get; }

        // Текущая продажа. Не может быть Deferred
        Domain.Sale CurrentSale { get; }

        // Список отложенных продаж
        IListData<Core.Database.AccountDatabase.Entities.Sale> Sales { get; }

        // Сделать текущую продажу отложенной. Без начального сохранения в БД
        // Текущая продажа при этом очищается
        void DeferCurrentSale();

        // Перенос продажи из Deferred в текущую
        // 1) Указанная продажа становится текущей
        // 2) Текущая продажа становится Deferred, если она не пустая
        void MoveDeferSaleToCurrent(Guid saleId);
        IListData<Domain.SaleItem> SaleItems { get; }
        Task SetCustomerEmailOrPhone(Domain.Sale sale, string customerEmailOrPhone);
        Task AddItemToSale(Domain.Sale sale, Domain.SaleItem saleItem);
        Task UpdateItemInSale(Domain.Sale sale, Domain.SaleItem saleItem);
        Task RemoveItemFromSale(Domain.Sale sale, Guid saleItemId);
        Task DeleteSale(Domain.Sale sale);

        Task RegisterSale(Domain.Sale sale);
        Task RestoreRegisterSale(Guid saleId);
        Task SetCashPaymentForSale(Domain.Sale sale, decimal cashPayment);
        Task SetCashlessPaymentForSale(Domain.Sale sale, decimal cashlessPayment);
        Task SetBonusPaymentForSale(Domain.Sale sale, decimal bonusPayment);
        /// <summary>
        /// Takes a Maybe, so a caller can pass no card.
        /// </summary>
        Task SetBonusCardForSale(Domain.Sale sale, Maybe<Domain.Referral> bonusCard);
        Task SetTransactionInfoForSale(Domain.Sale sale, TransactionInfo transactionInfo);
        Task SetDiscountTypeForSale(Domain.Sale sale, DiscountType discountType);
        Task SetDiscountForSale(Domain.Sale sale, decimal discount);
        Guid? LastSaleIdBeforeSending { get; }
        Guid? LastSaleIdAfterSending { get; }
        Guid LastUpdatedProductId { get; }
        event EventHandler ItemAddedToSale;
        Task SetOtherPaymentForSale(Domain.Sale sale, decimal otherPayment, OtherPaymentType otherPaymentType);
        /// <summary>
        /// Synchronous, like SetEvotorReceiptUuidForSale and UpdateSaleInDatabase, unlike the other
        /// per-sale setters.
        /// </summary>
        void SetCommentForSale(Domain.Sale sale, string comment);
        Task SetBonusCardSession(Domain.Sale sale);
        void SetEvotorReceiptUuidForSale(Domain.Sale sale, string receiptUuid);
        Task SetBonusCardGiftProducts(Domain.Sale sale, Maybe<Domain.Referral> bonusCard);
        /// <summary>
        /// rewriteSaleItems defaults to false, as does the parameter of the same name in
        /// ISaleRepository.InsertOrUpdateSale.
        /// </summary>
        void UpdateSaleInDatabase(Domain.Sale sale, bool rewriteSaleItems = false);
    }
}
