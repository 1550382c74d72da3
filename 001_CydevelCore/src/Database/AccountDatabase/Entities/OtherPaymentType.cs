namespace Cydevel.Core.Database.AccountDatabase.Entities
{
    /// <summary>
    /// Values 0 to 3 are generic kinds and 100 and up are named channels. AdditionalPaymentType
    /// reuses the same numbers for its shared members.
    /// </summary>
    public enum OtherPaymentType
    {
        /// <summary>
        /// Регулярная оплата
        /// </summary>
        Regular = 0,

        /// <summary>
        /// Предоплата
        /// </summary>
        Advance = 1,

        /// <summary>
        /// Кредит
        /// </summary>
        Credit = 2,

        /// <summary>
        /// Перевод с карты на карту
        /// </summary>
        CardToCardTransfer = 3,

        /// <summary>
        /// Иная
        /// </summary>
        Other = 100,

        /// <summary>
        /// Яндекс Еда
        /// </summary>
        YandexEda = 101,

        /// <summary>
        /// Delivery Club
        /// </summary>
        DeliveryClub = 102,

        /// <summary>
        /// Около,Черемушки
        /// </summary>
        OkoloCheremushki = 103,

        /// <summary>
        /// DD
        /// </summary>
        DD = 104,

        /// <summary>
        /// Foodport
        /// </summary>
        Foodport = 105,

        /// <summary>
        /// Мегамаркет
        /// </summary>
        Megamarket = 106,
    }
}
