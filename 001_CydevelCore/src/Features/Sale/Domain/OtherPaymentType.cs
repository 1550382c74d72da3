/*
 * Kinds of other payment. Values 0 to 3 form one group and Other starts a second group at 100, so
 * the numbers are not contiguous.
 */
namespace Cydevel.Core.Features.Sale.Domain
{
    public enum OtherPaymentType
    {
        Regular = 0,
        Advance = 1,
        Credit = 2,
        CardToCardTransfer = 3,

        Other = 100,
        YandexEda = 101,
        DeliveryClub = 102,
        OkoloCheremushki = 103,
        DD = 104,
        Foodport = 105,
        Megamarket = 106,
    }
}
