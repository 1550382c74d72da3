/*
 * Records which of six sale or payment screens opened the referral dialog.
 */
namespace Cydevel.Core.Features.Sale.ViewModels.SaleView
{
    public enum ReferralDialogOpenedFrom
    {
        FullSale,
        CashPayment,
        CashlessPayment,
        MixedPayment,
        AdditionalPayment,
        ZeroPayment,
    }
}
