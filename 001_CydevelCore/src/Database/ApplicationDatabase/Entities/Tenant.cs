using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    /// <summary>
    /// A shop (tenant) this device has signed in to, keyed by its name, in the layout of
    /// ApplicationDatabaseMigrationBase.V66Entities.Tenant.
    /// </summary>
    public sealed class Tenant
    {
        [PrimaryKey]
        public string Name { get; set; }

        public string Currency { get; set; }

        public bool ReferralEnabled { get; set; }

        /// <summary>
        /// The sign shown after prices, such as "₽" for RUB; an unknown code is shown as it is,
        /// and no code counts as RUB.
        /// </summary>
        public string GetCurrencySymbol()
        {
            switch (CurrencyCode)
            {
                case "RUB":
                    return "₽";
                case "USD":
                    return "$";
                case "EUR":
                    return "€";
                case "KZT":
                    return "₸";
                case "UAH":
                    return "₴";
                case "BYN":
                    return "Br";
                default:
                    return CurrencyCode;
            }
        }

        /// <summary>
        /// The currency as a short word, for receipts and reports printed where the sign may not
        /// print, such as "руб." for RUB.
        /// </summary>
        public string GetCurrencyShortWord()
        {
            switch (CurrencyCode)
            {
                case "RUB":
                    return "руб.";
                case "BYN":
                    return "бел. руб.";
                case "KZT":
                    return "тг.";
                case "UAH":
                    return "грн.";
                default:
                    return CurrencyCode;
            }
        }

        private string CurrencyCode => string.IsNullOrWhiteSpace(Currency) ? "RUB" : Currency.Trim().ToUpperInvariant();
    }
}
