using System;
using System.Globalization;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Formats and parses prices, amounts and dates for the screens, in the current culture.
    /// Prices carry two decimals and amounts up to three. Text for display groups thousands;
    /// text for an edit field (forEdit) does not, so it can be typed over and parsed back.
    /// </summary>
    public static class ValuesConverter
    {
        private const int _priceDecimals = 2;
        private const int _amountDecimals = 3;

        /// <summary>
        /// Rounds to kopecks, halves away from zero: 1.005 gives 1.01.
        /// </summary>
        public static decimal RoundPrice(this decimal price)
        {
            return Math.Round(price, _priceDecimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds down to a multiple of step: 1.239 to 0.01 gives 1.23, 47 to 10 gives 40.
        /// </summary>
        public static decimal FloorTo(this decimal value, decimal step)
        {
            return Math.Floor(value / step) * step;
        }

        public static double FloorTo(this double value, double step)
        {
            return Math.Floor(value / step) * step;
        }

        /// <summary>
        /// 1234.5 gives "1 234.50" for display and "1234.50" for editing (separators as the
        /// culture has them).
        /// </summary>
        public static string GetFormatPrice(this decimal price, bool forEdit = false)
        {
            return RoundPrice(price).ToString(forEdit ? "0.00" : "#,0.00", CultureInfo.CurrentCulture);
        }

        public static string GetFormatPriceWithCurrency(this decimal price, string currencySymbol)
        {
            return string.IsNullOrEmpty(currencySymbol)
                ? GetFormatPrice(price)
                : GetFormatPrice(price) + " " + currencySymbol;
        }

        /// <summary>
        /// Trailing zeros are dropped: 2 gives "2", 1.250 gives "1.25", 1234 gives "1 234" for
        /// display and "1234" for editing.
        /// </summary>
        public static string GetFormatCount(this decimal amount, bool forEdit = false)
        {
            return amount.ToString(forEdit ? "0.###" : "#,0.###", CultureInfo.CurrentCulture);
        }

        public static string GetFormatAmountWithUnit(decimal amount, string unitTitle)
        {
            return string.IsNullOrEmpty(unitTitle)
                ? GetFormatCount(amount)
                : GetFormatCount(amount) + " " + unitTitle;
        }

        public static string GetFormatAmountOfItems(decimal amount)
        {
            return GetFormatAmountWithUnit(amount, CommonResources.amount_pcs);
        }

        /// <summary>
        /// The count of items and their total, as in "3 pcs, 170.00 ₽".
        /// </summary>
        public static string GetItemsCountPriceString(decimal itemsCount, decimal price, string currencySymbol)
        {
            return GetFormatAmountOfItems(itemsCount) + ", " + GetFormatPriceWithCurrency(price, currencySymbol);
        }

        public static string GetItemNameWithUnit(this string title, string unitTitle)
        {
            return string.IsNullOrEmpty(unitTitle) ? title : title + ", " + unitTitle;
        }

        public static string ConvertDateToString(DateTime date)
        {
            return date.ToString("d", CultureInfo.CurrentCulture);
        }

        public static string GetFormatDateTimeString(DateTime dateTime)
        {
            return dateTime.ToString("g", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Accepts a non-negative number with at most two decimals.
        /// </summary>
        public static bool TryParsePrice(this string text, out decimal price)
        {
            return TryParse(text, _priceDecimals, out price);
        }

        /// <summary>
        /// Accepts a non-negative number with at most three decimals.
        /// </summary>
        public static bool TryParseAmount(string text, out decimal amount)
        {
            return TryParse(text, _amountDecimals, out amount);
        }

        /// <summary>
        /// Reads digits with at most the current culture's decimal separator, so that the
        /// view models' decimal.Parse reads any accepted text to the same value.
        /// </summary>
        private static bool TryParse(string text, int maxDecimals, out decimal value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;

            if (!decimal.TryParse(text, NumberStyles.AllowDecimalPoint, NumberFormatInfo.CurrentInfo, out var parsed)) return false;
            if (parsed < 0 || Math.Round(parsed, maxDecimals) != parsed) return false;

            value = parsed;
            return true;
        }
    }
}
