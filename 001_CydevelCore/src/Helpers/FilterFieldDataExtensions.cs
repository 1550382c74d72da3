/*
 * Input filters for text fields: each takes a pending edit and returns it unchanged, with a
 * normalized or emptied insert, or with the change discarded. The amount and price filters
 * normalize the resulting text and check it with ValuesConverter, the line filter limits newlines
 * and the validate filter defers to a caller's predicate. All take and return FilterFieldData, so
 * they can be chained.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Helpers
{
    public static class FilterFieldDataExtensions
    {
        public static FilterFieldData AmountInputFilter(this FilterFieldData filterFieldData) =>
            FilterAmount(filterFieldData, false);

        public static FilterFieldData PriceInputFilter(this FilterFieldData filterFieldData) =>
            FilterAmount(filterFieldData, true);

        private static FilterFieldData FilterAmount(FilterFieldData filterFieldData, bool isPrice)
        {
            var willBe = filterFieldData.WillBe;

            // An empty result, such as after deleting all text, is accepted without parsing.
            if (String.IsNullOrEmpty(willBe)) return filterFieldData;

            // Whitespace is dropped, then both '.' and ',' become the culture's currency decimal
            // separator and group separators are removed; in a culture whose separator is ',' the
            // inputs "1.5" and "1,5" are both checked as "1,5". This normalized copy is used only
            // for the check.
            willBe = Regex.Replace(willBe, "\\s+", string.Empty);
            willBe = willBe.Replace(
                ".",
                NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
            willBe = willBe.Replace(
                ",",
                NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
            willBe = willBe.Replace(
                NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator,
                string.Empty);

            var isValid = isPrice
                ? ValuesConverter.TryParsePrice(willBe, out _)
                : ValuesConverter.TryParseAmount(willBe, out _);

            // Only the inserted part is normalized in the same way; the existing text Now is left
            // as it is.
            if (isValid)
            {
                var insert = Regex.Replace(filterFieldData.ForInsert, "\\s+", string.Empty);
                insert = insert
                    .Replace(".", NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator)
                    .Replace(",", NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator)
                    .Replace(NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator, string.Empty);
                return filterFieldData.WithOtherInsert(insert);
            }

            // Text that does not parse turns into an edit that puts back the replaced text.
            return filterFieldData.DiscardChanges();
        }

        /// <summary>
        /// Rejects newline-carrying inserts after which the text would hold maxLineCount or more newlines. With
        /// maxLineCount 3 and two newlines present, pasting "a\nb" becomes an empty insert. The
        /// range is kept, so selected text is still removed.
        /// </summary>
        public static FilterFieldData MaxLinesInputFilter(
            this FilterFieldData filterFieldData,
            int maxLineCount)
        {
            var insertedNewlines = filterFieldData.ForInsert.Count(c => c == '\n');
            var willBeNewlines = filterFieldData.WillBe.Count(c => c == '\n');

            return willBeNewlines >= maxLineCount && insertedNewlines > 0
                ? filterFieldData.WithOtherInsert("")
                : filterFieldData;
        }

        /// <summary>
        /// Receives the current text and the text after the edit; returning false rejects the edit.
        /// </summary>
        public delegate bool Validate(string now, string willBe);

        public static FilterFieldData ValidateInputFilter(
            this FilterFieldData filterFieldData,
            Validate validate)
        {
            // A null validator accepts every edit.
            var isValid = validate?.Invoke(filterFieldData.Now, filterFieldData.WillBe) ?? true;

            return isValid ? filterFieldData : filterFieldData.DiscardChanges();
        }
    }
}
