/*
 * Uses the same numbers as OtherPaymentType for each shared name, but has no Regular (0) or
 * CardToCardTransfer (3).
 */
namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    public enum AdditionalPaymentType
    {
        Advance = 1,
        Credit = 2,
        Other = 100,
        YandexEda = 101,
        DeliveryClub = 102,
        OkoloCheremushki = 103,
        DD = 104,
        Foodport = 105,
        Megamarket = 106,
    }
}
