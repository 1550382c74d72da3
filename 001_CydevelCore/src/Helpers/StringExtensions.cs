namespace Cydevel.Core.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Compares two strings ordinally, treating null and the empty string as equal.
        /// </summary>
        public static bool SmartEquals(this string value, string other)
        {
            if (string.IsNullOrEmpty(value) && string.IsNullOrEmpty(other)) return true;
            return string.Equals(value, other, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Replaces the characters in range with insert: "abcdef" with (1, 2) and "XY" gives
        /// "aXYdef". The range must lie within the text.
        /// </summary>
        public static string Replace(this string value, Range range, string insert)
        {
            return value.Remove(range.Location, range.Length).Insert(range.Location, insert ?? string.Empty);
        }
    }
}
