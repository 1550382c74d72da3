/*
 * Maps an additional payment kind, from either the domain enum or the stored enum, to the
 * localized name shown for it. The domain overload converts its value with ToEntity and hands it
 * to the stored-enum overload, so both share the one switch. Any kind the switch does not list
 * gets a generic name.
 */
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Database.AccountDatabase.Entities.Logic
{
    public static class OtherPaymentExtension
    {
        /// <summary>
        /// The name shown for an additional payment kind of a sale or refund being made.
        /// </summary>
        public static string GetOtherPaymentTypeName(this Features.Sale.Domain.OtherPaymentType otherPaymentType)
        {
            // Converting first keeps every name in the single switch below, so a name is added or
            // changed in one place only.
            return otherPaymentType.ToEntity().GetOtherPaymentTypeName();
        }

        /// <summary>
        /// The name shown for an additional payment kind.
        /// </summary>
        public static string GetOtherPaymentTypeName(this OtherPaymentType otherPaymentType)
        {
            switch (otherPaymentType)
            {
                case OtherPaymentType.Advance:
                    return CommonResources.additional_payment_advance;
                case OtherPaymentType.Credit:
                    return CommonResources.additional_payment_credit;
                case OtherPaymentType.CardToCardTransfer:
                    return CommonResources.additional_payment_card2card;
                case OtherPaymentType.Other:
                    return CommonResources.additional_payment_other;
                case OtherPaymentType.YandexEda:
                    return CommonResources.additional_payment_yandex_eda;
                case OtherPaymentType.DeliveryClub:
                    return CommonResources.additional_payment_delivery_club;
                case OtherPaymentType.OkoloCheremushki:
                    return CommonResources.additional_payment_okolo_cheremushki;
                case OtherPaymentType.DD:
                    return CommonResources.additional_payment_dd;
                case OtherPaymentType.Foodport:
                    return CommonResources.additional_payment_foodport;
                case OtherPaymentType.Megamarket:
                    return CommonResources.additional_payment_megamarket;
                // Unlisted values get the generic text rather than an exception, including numbers
                // cast to the enum that match no member.
                default:
                    return CommonResources.common_additionally;
            }
        }
    }
}
