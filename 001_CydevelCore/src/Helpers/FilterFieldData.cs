/*
 * Describes a pending text edit: the current text, the range about to be replaced and the text to
 * insert there, with WillBe giving the text after the edit. Instances are immutable; filters build
 * changed copies through WithOtherInsert.
 */
using System;

namespace Cydevel.Core.Helpers
{
    public struct FilterFieldData
    {
        public FilterFieldData(string now, Range range, string forInsert) : this()
        {
            _now = now;
            Range = range;
            _forInsert = forInsert;
        }

        private readonly string _now;

        /// <summary>
        /// A null text, as in default(FilterFieldData), reads as empty.
        /// </summary>
        public string Now => _now ?? String.Empty;

        public Range Range { get; }

        private readonly string _forInsert;

        public string ForInsert => _forInsert ?? String.Empty;
        /// <summary>
        /// Substring throws ArgumentOutOfRangeException when the range reaches past the end of Now.
        /// </summary>
        public string ForReplace => Now.Substring(Range.Location, Range.Length);
        public string WillBe => Now.Replace(Range, ForInsert);

        /// <summary>
        /// The replaced text is inserted in its own place, so the edit changes nothing; for Now
        /// "abcd" and range (1, 2) the insert becomes "bc".
        /// </summary>
        public FilterFieldData DiscardChanges()
            => WithOtherInsert(ForReplace);

        public FilterFieldData WithOtherInsert(string forInsert)
        {
            // A null insert keeps the current insert rather than clearing it.
            if (forInsert == null) return this;
            return new FilterFieldData(Now, Range, forInsert);
        }

        public static FilterFieldData ChangeFullText(string now, string willBe)
            => new FilterFieldData(now, new Range(0, now.Length), willBe);
    }
}
