/*
 * Explicit values name the refund item pages: Amount is 0 and Payment is 1.
 */
namespace Cydevel.Core.Features.Refund
{
    public enum RefundItemPage
    {
        Amount = 0,
        Payment = 1
    }
}
