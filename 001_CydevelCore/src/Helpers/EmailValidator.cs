using System.Text.RegularExpressions;

namespace Cydevel.Core.Helpers
{
    public static class EmailValidator
    {
        /// <summary>
        /// One '@' with a non-empty local part before it and a dotted domain after it, with no
        /// spaces: "a@b.ru" passes, "a@b", "@b.ru" and "a b@c.ru" do not.
        /// </summary>
        private static readonly Regex _emailRegex = new Regex(@"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$", RegexOptions.Compiled);

        public static bool IsValidEMail(this string email)
        {
            return !string.IsNullOrWhiteSpace(email) && _emailRegex.IsMatch(email.Trim());
        }
    }
}
