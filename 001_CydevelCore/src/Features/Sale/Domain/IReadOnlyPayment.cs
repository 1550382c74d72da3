/*
 * View of a payment split into cash, cashless, bonus and other, with Total and optional
 * transaction info. Only OtherPaymentType has a setter.
 */
using System;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Sale.Domain
{
    public interface IReadOnlyPayment : IEquatable<Payment>
    {
        decimal Cash { get; }
        decimal Cashless { get; }
        decimal Bonus { get; }
        decimal Other { get; }
        decimal Total { get; }
        OtherPaymentType OtherPaymentType { get; set; }
        Maybe<TransactionInfo> TransactionInfo { get; }
    }
}
