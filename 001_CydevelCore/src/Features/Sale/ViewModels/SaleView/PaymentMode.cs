/*
 * Enumerates twelve payment modes. The values are implicit, so inserting a member shifts the
 * numbers of all later ones.
 */
namespace Cydevel.Core.Features.Sale.ViewModels.SaleView
{
    public enum PaymentMode
    {
        CashOnly,
        CashlessOnly,
        Mixed,
        Advance,
        Credit,
        Other,
        YandexEda,
        DeliveryClub,
        OkoloCheremushki,
        DD,
        Foodport,
        Megamarket,
    }
}
