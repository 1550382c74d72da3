/*
 * Declares the refund workflow over StatisticSale data. It fetches sales, either all or between
 * two dates, and builds a Refund for one item and amount or for the whole sale. It sets the cash
 * and cashless parts, then sends the Refund and receives a StatisticSale inside a Result.
 * GetRefundDomainSaleForFiscal turns the same inputs into a Domain Sale. The read-only properties
 * expose item ids and flags from before and after sending.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace Cydevel.Core.Features.Refund
{
    public interface IRefundService
    {
        Task<Result<List<StatisticSale>>> GetSalesForRefund();
        Task<Result<List<StatisticSale>>> GetSalesForRefund(DateTime startDate, DateTime finishDate);
        Task<Result<Api.Cydevel.Data.Refund>> GetRefund(StatisticSale sale, StatisticItem saleItem, decimal amount);
        Task<Result<Api.Cydevel.Data.Refund>> GetRefundAll(StatisticSale sale);
        void SetCashRefund(Api.Cydevel.Data.Refund refund, decimal cashRefund);
        void SetCashlessRefund(Api.Cydevel.Data.Refund refund, decimal cashlessRefund);
        Task<Result<StatisticSale>> SendRefund(StatisticSale sale, StatisticItem saleItem, Api.Cydevel.Data.Refund refund);
        Task<Result<StatisticSale>> SendRefundAll(StatisticSale sale, Api.Cydevel.Data.Refund refund);
        decimal GetInitialRefundAmound(StatisticSale sale, StatisticItem saleItem);
        /// <summary>
        /// The item overload also takes the SaleItemComponent list, and the whole-sale overload
        /// does not.
        /// </summary>
        Sale.Domain.Sale GetRefundDomainSaleForFiscal(StatisticSale sale, StatisticItem item, Api.Cydevel.Data.Refund refund, List<SaleItemComponent> components);
        Sale.Domain.Sale GetRefundDomainSaleForFiscal(StatisticSale sale, Api.Cydevel.Data.Refund refund);

        long RefundItemIdBeforeSending { get; }
        long RefundItemIdAfterSending { get; }
        bool RefundItemWasRefunded { get; }
        bool RefundAllWasRefunded { get; }
        string EvotorRefundReceiptUuid { get; set; }
    }
}
