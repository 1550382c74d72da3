using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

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

        /// <summary>
        /// Whether query occurs in the value, ignoring case; a null or empty value never matches.
        /// </summary>
        public static bool CydevelSearch(this string value, string query)
        {
            return !string.IsNullOrEmpty(value) && value.IndexOf(query ?? string.Empty, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Whether any of the values matches the query as in CydevelSearch.
        /// </summary>
        public static bool CydevelSearch(this IEnumerable<string> values, string query)
        {
            return values != null && values.Any(value => value.CydevelSearch(query));
        }

        /// <summary>
        /// "monday" gives "Monday", in the current culture; null and the empty string stay as
        /// they are.
        /// </summary>
        public static string FirstCharToUpper(this string value)
        {
            return string.IsNullOrEmpty(value)
                ? value
                : char.ToUpper(value[0], CultureInfo.CurrentCulture) + value.Substring(1);
        }

        /// <summary>
        /// Base64 of the text's UTF-8 bytes.
        /// </summary>
        public static string Base64Encode(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        /// <summary>
        /// Whether the tenant is written as the address of a server (http:// or https://) rather
        /// than as a shop name.
        /// </summary>
        public static bool IsTenantCustomUrl(this string tenant)
        {
            return tenant != null
                   && (tenant.Trim().StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                       || tenant.Trim().StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The server address written as a tenant, without surrounding spaces and trailing
        /// slashes: "http://127.0.0.1:5000/" gives "http://127.0.0.1:5000".
        /// </summary>
        public static string GetTenantFromCustomUrl(this string tenant)
        {
            return tenant.Trim().TrimEnd('/');
        }

        /// <summary>
        /// Address of the picture at the size the price list tiles show (the server scales the
        /// picture to the width asked in the query).
        /// </summary>
        public static string PictureUrlWithSmallSize(this string pictureUrl) => PictureUrlWithWidth(pictureUrl, 200);

        /// <summary>
        /// Address of the picture at the size of list icons.
        /// </summary>
        public static string PictureUrlWithSmallestSize(this string pictureUrl) => PictureUrlWithWidth(pictureUrl, 64);

        /// <summary>
        /// Address of the picture at the size an item card shows it.
        /// </summary>
        public static string PictureUrlWithBigSize(this string pictureUrl) => PictureUrlWithWidth(pictureUrl, 800);

        /// <summary>
        /// Adds the width to the query of the address; no picture gives the empty string.
        /// </summary>
        private static string PictureUrlWithWidth(string pictureUrl, int width)
        {
            if (string.IsNullOrWhiteSpace(pictureUrl)) return string.Empty;
            return pictureUrl + (pictureUrl.Contains("?") ? "&" : "?") + "width=" + width.ToString(CultureInfo.InvariantCulture);
        }
    }
}
