/*
 * Value struct pairing a StatisticSale with an API Refund record; the constructor assigns both,
 * and both stay settable afterwards.
 */
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Refund
{
    public struct RefundAllDialogArgs
    {
        public StatisticSale Sale { get; set; }
        public Api.Cydevel.Data.Refund Refund { get; set; }

        public RefundAllDialogArgs(StatisticSale sale, Api.Cydevel.Data.Refund refund)
        {
            Sale = sale;
            Refund = refund;
        }
    }
}
