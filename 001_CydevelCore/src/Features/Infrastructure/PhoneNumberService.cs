using System.Linq;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Russian phone numbers: ten national digits, written with or without a leading 7 or 8 and
    /// any spaces, brackets or dashes. The formatted form is "+7" and the ten digits.
    /// </summary>
    public sealed class PhoneNumberService : IPhoneNumberService
    {
        private const int _nationalLength = 10;

        public bool IsPhoneValid(string phone)
        {
            return GetNationalDigits(phone) != null;
        }

        /// <summary>
        /// Null when the input is not a usable phone number.
        /// </summary>
        public string FormatPhoneNumber(string phone)
        {
            var national = GetNationalDigits(phone);
            return national == null ? null : "+7" + national;
        }

        private static string GetNationalDigits(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
            {
                return null;
            }

            phone = phone.Trim();

            var allowed = phone.All(c => char.IsDigit(c) || c == '+' || c == ' ' || c == '(' || c == ')' || c == '-');
            // A plus is only allowed in front.
            if (!allowed || phone.LastIndexOf('+') > 0)
            {
                return null;
            }

            var digits = new string(phone.Where(char.IsDigit).ToArray());
            if (phone.StartsWith("+"))
            {
                return digits.Length == _nationalLength + 1 && digits[0] == '7' ? digits.Substring(1) : null;
            }

            if (digits.Length == _nationalLength + 1 && (digits[0] == '7' || digits[0] == '8'))
            {
                return digits.Substring(1);
            }

            return digits.Length == _nationalLength ? digits : null;
        }
    }
}
